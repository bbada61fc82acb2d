// The client's Tailwind (v3) setup, built into ../wwwroot/css/app.css by the command in README.md.
// The colours are the ones TailwindColourService lists.
module.exports = {

    content: {
        relative: true,
        files: [
            '../src/**/*.{razor,cs,html}',
            '../wwwroot/**/*.html',
        ],
    },

    theme: {
        extend: {
            blur: {
               xs:'2px'
            },
            colors: {
                'dashboard-background': '#404040',
                'dashboard-search-background': '#333337',
                'dashboard-text': '#FFFFFF',
                'dashboard-item-highlight': '#F4791F',
                'dashboard-item-highlight-foreground': '#f3f3f3',
                'dashboard-item': '#555555',
                'dashboard-interactive-element': '#396A96',
                'dashboard-error': '#A5392E',
                'dashboard-warning': '#E5E67E',
                'dashboard-disabled': '#333337',
                'dashboard-titlebar': '#A0A0A0',
                'dashboard-area-titlebar': '#454545',
                'dashboard-area-appbar': '#a0a0a0',
                'dashboard-area-appbar-item': '#dddddd',
                'dashboard-input': '#000000',
                'dashboard-button-default': '#437094',
                'dashboard-hover-button-default': '#8cb5d7',
                'dashboard-button-cancel': '#a5392e',
                'dashboard-button-disabled': '#555555',
                'dashboard-custom-colour-1': '#232323',
                'dashboard-custom-colour-2': '#d9d9d9',
                'dashboard-custom-colour-3': '#507b92',
                'dashboard-custom-colour-4': '#ea164a',
                'dashboard-custom-colour-5': '#1212dc',
                'dashboard-custom-colour-6': '#f4791f',
                'dashboard-custom-colour-7': '#d2d22d',
                'dashboard-custom-colour-8': '#730d73',
            },
            // list items are 90 x 50 (VirtualList's itemWidth / itemHeight)
            spacing: {
                'dashboard-icon-width': '90px',
                'dashboard-icon-height': '50px',
            },
            // steps the components name beyond Tailwind 3's defaults (DialogViewer's z-99, SceneSelection,
            // GpoKey.Drop, GpiKeysPanel, Key, TreeNode)
            zIndex: { '2': '2', '5': '5', '99': '99' },
            scale: { '80': '.8' },
            borderWidth: { '1': '1px' },
            strokeWidth: { '5': '5' },
            // the selected item's outline (ItemIcon)
            keyframes: {
                pulseColor: {
                    '0%, 100%': { stroke: '#F4791F' },
                    '50%': { stroke: '#555555' },
                },
            },
            animation: {
                pulseColor: 'pulseColor 1.5s ease-in-out infinite',
            },
        }
    },

    plugins: [],

    // DashboardButton and ColourSelector build "bg-" / "text-" / "hover:" classes from colour names at run time
    // (only the colour utilities: a bare /dashboard/ pattern also makes every opacity step, over 1.5 MB of css)
    safelist: [
        { pattern: /^(bg|text|border|fill|stroke)-dashboard-[a-z0-9-]+$/, variants: ['hover'] },
        { pattern: /^(bg|text)-(cyan-700|white|black)$/, variants: ['hover'] },
    ]
}
