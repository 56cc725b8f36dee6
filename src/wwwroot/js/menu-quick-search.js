// MenuQuickSearch's browser side: hides the search while the header has no room for it, Ctrl+M
// focuses it, and the result panel is placed under the input.
let onResize = null;
let onShortcut = null;

/** Width the header row leaves free for the search: its width less its other non-empty columns. */
function freeSpace(wrap) {
    const row = wrap.closest('.ant-row');
    if (!row) {
        return Infinity;
    }
    let used = 0;
    for (const column of row.children) {
        if (!column.contains(wrap) && column.childElementCount > 0) {
            used += column.getBoundingClientRect().width;
        }
    }
    return row.clientWidth - used;
}

export function init(wrapId, panelId, requiredSpace) {
    const wrap = document.getElementById(wrapId);
    if (!wrap || !document.getElementById(panelId)) {
        return false;
    }
    dispose();
    onResize = () => {
        wrap.style.display = freeSpace(wrap) < requiredSpace ? 'none' : '';
    };
    window.addEventListener('resize', onResize);
    onResize();
    return true;
}

export function registerShortcut(wrapId) {
    if (onShortcut) {
        document.removeEventListener('keydown', onShortcut);
    }
    onShortcut = (e) => {
        if (e.ctrlKey && !e.altKey && !e.metaKey && e.code === 'KeyM') {
            const input = document.getElementById(wrapId)?.querySelector('input');
            if (input) {
                e.preventDefault();
                input.focus();
            }
        }
    };
    document.addEventListener('keydown', onShortcut);
}

export function position(wrapId, panelId) {
    const wrap = document.getElementById(wrapId);
    const panel = document.getElementById(panelId);
    if (!wrap || !panel) {
        return;
    }
    const box = wrap.getBoundingClientRect();
    panel.style.top = `${box.bottom + 4}px`;
    panel.style.left = `${box.left}px`;
    panel.style.minWidth = `${box.width}px`;
}

export function dispose() {
    if (onResize) {
        window.removeEventListener('resize', onResize);
        onResize = null;
    }
    if (onShortcut) {
        document.removeEventListener('keydown', onShortcut);
        onShortcut = null;
    }
}
