/*
 * Builds a lookup of named colours from a Tailwind configuration held as a string: the constructor
 * parses the colors block once into Items, mapping each colour name to its hex value, and keeps
 * the whole text in ColourFile.
 */
using System.Collections.Generic;
using System;


namespace Infinity.Client.Services
{
    public class TailwindColourService
    {
        public Dictionary<string, string> Items { get; set; } = new Dictionary<string, string>();
        public string ColourFile { get; set; }

        /// <summary>
        /// The constructor reads only the colors object, so each entry there must sit on its own
        /// line, indented by at least fifteen spaces, with no braces inside.
        /// </summary>
        public string config = @"
module.exports = {

    content: [
        '!**/{bin,obj,node_modules}/**',
        '**/*.{razor,html}',
    ],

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
        }
    },

    variants: {
        extend: {
            display: [""group-hover""],
        },
    },

    plugins: [],

    safelist: [{ pattern: /dashboard/, }]
}
";
        public TailwindColourService()
        {
            string input = config;
            ColourFile = input;
            string start = "colors: {";
            string end = "}";
            // The start index is just past "colors: {", and the length runs to the first "}" after
            // that point, which here closes the colors object.
            string result = input.Substring(input.IndexOf(start) + start.Length, input.IndexOf(end, input.IndexOf(start) + start.Length) - (input.IndexOf(start) + start.Length));
            // Entries are indented sixteen spaces, so splitting on fifteen leaves one space before
            // each entry, plus whitespace-only pieces from line breaks and the closing indent that
            // the next line removes.
            List<string> splitResults = new List<string>(result.Split("               "));
            splitResults.RemoveAll(string.IsNullOrWhiteSpace);
            foreach (string s in splitResults)
            {
                // Example: the piece 'dashboard-text': '#FFFFFF', with its line break loses
                // quotes, the break, the comma and the spaces, becoming dashboard-text:#FFFFFF,
                // which splits into a name and a value.
                string[] keypairs = s.Replace("'", string.Empty).Replace("'", string.Empty).Replace("\r\n", string.Empty).Replace(",", string.Empty).Replace(" ", string.Empty).Trim().Split(":");
                // Dictionary.Add throws on a repeated name, and a piece with no colon has no
                // keypairs[1], so either case makes the constructor throw.
                Items.Add(keypairs[0], keypairs[1]);
            }

        }
    }
}
