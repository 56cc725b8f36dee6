// AppUpdateNotifier's browser side: reads a version tag of the boot file and reports when the tab
// becomes visible again.
let onVisible = null;

/** FNV-1a hash of a text, used when the server sends neither ETag nor Last-Modified. */
function hash(text) {
    let h = 0x811c9dc5;
    for (let i = 0; i < text.length; i++) {
        h ^= text.charCodeAt(i);
        h = Math.imul(h, 0x01000193);
    }
    return (h >>> 0).toString(16);
}

export async function fetchBootTag(path) {
    try {
        const response = await fetch(path, { cache: 'no-store' });
        if (!response.ok) {
            return null;
        }
        return response.headers.get('ETag')
            ?? response.headers.get('Last-Modified')
            ?? hash(await response.text());
    } catch {
        return null;
    }
}

export function registerVisibilityListener(dotNetRef) {
    unregisterVisibilityListener();
    onVisible = () => {
        if (document.visibilityState === 'visible') {
            dotNetRef.invokeMethodAsync('OnPageVisible');
        }
    };
    document.addEventListener('visibilitychange', onVisible);
}

export function unregisterVisibilityListener() {
    if (onVisible) {
        document.removeEventListener('visibilitychange', onVisible);
        onVisible = null;
    }
}
