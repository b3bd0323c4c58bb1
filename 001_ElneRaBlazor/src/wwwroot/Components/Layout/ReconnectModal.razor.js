// Drives ReconnectModal's dialog: Blazor sets its state classes and seconds, this opens and closes
// it and wires the Retry and Resume buttons.
const reconnectModal = document.getElementById('components-reconnect-modal');
reconnectModal.addEventListener('components-reconnect-state-changed', handleReconnectStateChanged);
document.getElementById('components-reconnect-button').addEventListener('click', retry);
document.getElementById('components-resume-button').addEventListener('click', resume);

function handleReconnectStateChanged(event) {
    const state = event.detail.state;
    if (state === 'show' || state === 'paused') {
        if (!reconnectModal.open) reconnectModal.showModal();
    } else if (state === 'hide') {
        reconnectModal.close();
    } else if (state === 'rejected') {
        location.reload();
    }
}

async function retry() {
    try {
        // false: the server no longer has this circuit; resuming starts it again from saved state.
        if (!await Blazor.reconnect() && !await Blazor.resumeCircuit()) location.reload();
    } catch {
        location.reload();
    }
}

async function resume() {
    try {
        if (!await Blazor.resumeCircuit()) location.reload();
    } catch {
        location.reload();
    }
}
