// Classic script: MainLayout calls window.isMobileDevice() when neither the persisted state nor
// the request's User-Agent decided the shell. True on phones and tablets.
window.isMobileDevice = function () {
    if (navigator.userAgentData && navigator.userAgentData.mobile) {
        return true;
    }
    // iPadOS reports a desktop Safari User-Agent, but has a touch screen.
    return /Android|iPhone|iPad|iPod|Mobile|Windows Phone|IEMobile|Opera Mini|BlackBerry/i.test(navigator.userAgent)
        || (navigator.platform === 'MacIntel' && navigator.maxTouchPoints > 1);
};
