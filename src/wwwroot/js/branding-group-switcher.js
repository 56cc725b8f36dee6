// Keyboard support for BrandingGroupSwitcher: Alt+M opens the dropdown (through the component),
// ArrowUp/ArrowDown move the focus among its items.
const bindings = new Map();

export function init(containerId, dotNetRef) {
    const container = document.getElementById(containerId);
    if (!container) {
        return false;
    }
    dispose(containerId);

    const onShortcut = (e) => {
        if (e.altKey && !e.ctrlKey && !e.metaKey && e.code === 'KeyM') {
            e.preventDefault();
            dotNetRef.invokeMethodAsync('OnShortcutAsync');
        }
    };
    const onArrow = (e) => {
        if (e.key !== 'ArrowDown' && e.key !== 'ArrowUp') {
            return;
        }
        const items = [...container.querySelectorAll('.branding-group-switcher-item')];
        if (items.length === 0) {
            return;
        }
        e.preventDefault();
        const index = items.indexOf(document.activeElement);
        const step = e.key === 'ArrowDown' ? 1 : -1;
        items[(index + step + items.length) % items.length].focus();
    };

    document.addEventListener('keydown', onShortcut);
    container.addEventListener('keydown', onArrow);
    bindings.set(containerId, { container, onShortcut, onArrow });
    return true;
}

export function focusSelectedItem(containerId) {
    const container = document.getElementById(containerId);
    const item = container?.querySelector('.branding-group-switcher-item.is-active')
        ?? container?.querySelector('.branding-group-switcher-item');
    item?.focus();
}

export function dispose(containerId) {
    const binding = bindings.get(containerId);
    if (!binding) {
        return;
    }
    document.removeEventListener('keydown', binding.onShortcut);
    binding.container.removeEventListener('keydown', binding.onArrow);
    bindings.delete(containerId);
}
