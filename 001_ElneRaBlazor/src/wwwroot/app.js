// Browser side of the kitchen display: the functions the components call through JS interop.
(function () {
    const baseCardWidth = 280;
    let fontScaleHandler = null;

    window.nextAnimationFrame = () => new Promise(resolve => requestAnimationFrame(() => resolve()));

    window.measureOrderItemHeightsWithin = element =>
        element ? Array.from(element.querySelectorAll('.order-item'), item => Math.round(item.getBoundingClientRect().height)) : [];

    // Classic shows one card per column, Tiled two cards a column.
    window.getGridCellHeight = () => {
        const grid = document.querySelector('.classic-grid, .tiled-grid');
        if (!grid) return window.innerHeight;
        return grid.classList.contains('tiled-grid') ? (grid.clientHeight - 8) / 2 : grid.clientHeight;
    };

    window.getFontScale = () => parseFloat(localStorage.getItem('fontScale')) || 1;

    window.getColumnsForWidth = scale => {
        const sidebar = document.querySelector('.sidebar');
        const width = window.innerWidth - (sidebar ? sidebar.offsetWidth : 0);
        return Math.max(1, Math.floor(width / (baseCardWidth * (scale || 1))));
    };

    function notifyFontScaleHandler() {
        if (fontScaleHandler) {
            fontScaleHandler.invokeMethodAsync('OnFontScaleChangedFromJs', window.getColumnsForWidth(window.getFontScale()))
                .catch(() => { });
        }
    }

    window.registerFontScaleHandler = dotNetRef => { fontScaleHandler = dotNetRef; };

    window.setFontScale = scale => {
        localStorage.setItem('fontScale', scale);
        document.documentElement.style.setProperty('--font-scale', scale);
        notifyFontScaleHandler();
    };

    window.addEventListener('resize', notifyFontScaleHandler);

    window.getLayoutConfig = () => localStorage.getItem('layoutMode') || 'Classic';

    window.setLayoutConfig = mode => localStorage.setItem('layoutMode', mode);

    window.setFocusToElement = id => document.getElementById(id)?.focus();

    window.scrollItemIntoView = id => document.getElementById(id)?.scrollIntoView({ block: 'nearest' });

    window.playStationSound = name => new Audio('sounds/' + name).play().catch(() => { });
})();
