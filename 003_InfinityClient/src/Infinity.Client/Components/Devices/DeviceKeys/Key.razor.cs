/*
 * Renders one device key slot as a Blazor component whose markup is built by hand, and turns drops
 * on it into key DTOs for the drag-and-drop service. Before each render, OnParametersSet
 * recomputes the colour style and looks up the key's intercom through the data service by
 * IntercomId and Scene, to decide whether it counts as commentary. BuildRenderTree then picks one
 * body: an empty slot (on-air, placeholder or invalid), a commentary icon with a label, or a
 * DtoVisualizer for the assigned data object. For empty slots it also overlays the key number or
 * PGM. OnDrop copies the current parameters into a Key DTO and awaits DragDropService.Dropped with
 * it, while OnDropCancel passes null instead.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Infinity.Client.Components.Devices.DeviceKeys
{
    /// <summary>
    /// Implements IDtoRenderer for the shared Key DTO, and all markup and event wiring come from
    /// BuildRenderTree rather than a Razor template.
    /// </summary>
    public class Key : ComponentBase, IDtoRenderer<Infinity.Shared.Dtos.Key>
    {
        #region Injections

        /// <summary>
        /// Supplies the loaded data from which OnParametersSet resolves the intercom for IntercomId
        /// and Scene.
        /// </summary>
        [Inject] private DataService dataService { get; set; }
        /// <summary>
        /// Receives the Key DTO built by OnDrop, or null from OnDropCancel.
        /// </summary>
        [Inject] private DragDropService dragDropService { get; set; }
        [Inject] private IJSRuntime js { get; set; }

        #endregion Injections

        #region Parameters

        [Parameter] public string AssignmentId { get; set; }
        /// <summary>
        /// Consulted only when Data is null and IsOnAir is not true. Null and false both give the
        /// dashed placeholder, and only true gives the "!" slot.
        /// </summary>
        [Parameter] public bool? IsInvalid { get; set; }
        [Parameter] public bool IsSelected { get; set; }

        /// <summary>
        /// Positive values are printed in the corner of an empty slot and -10 prints PGM. The value
        /// is also written to data-index and copied into the dropped DTO.
        /// </summary>
        [Parameter] public int? Index { get; set; } // Key Index
        /// <summary>
        /// Null selects one of the empty-slot bodies, and any other value selects either the
        /// commentary icon or DtoVisualizer. Its Id becomes the dropped DTO's AssignmentId.
        /// </summary>
        [Parameter] public IDataObject Data { get; set; } // Assigned Data Object

        [Parameter] public string IntercomId { get; set; }
        [Parameter] public string Scene { get; set; }
        [Parameter] public bool? ActiveIso { get; set; }
        [Parameter] public string BackgroundColour { get; set; }
        [Parameter] public string ForegroundColour { get; set; }
        /// <summary>
        /// L Enabled together with T Disabled, on a commentary intercom, switches an assigned key's
        /// body to the commentary icon.
        /// </summary>
        [Parameter] public RoleTL? T { get; set; }   // Talk Role
        [Parameter] public RoleTL? L { get; set; }   // Listen Role
        [Parameter] public string Label { get; set; }
        [Parameter] public bool? LatchTalkDisabled { get; set; }
        [Parameter] public bool? LatchListenDisabled { get; set; }
        [Parameter] public int? VoxAuto { get; set; }
        /// <summary>
        /// When true, an empty slot shows ON AIR instead of the placeholder, and OnDrop returns
        /// without calling the drag-drop service.
        /// </summary>
        [Parameter] public bool? IsOnAir { get; set; }
        /// <summary>
        /// True adds pointer-events: none to the root element, hides the "+" on an empty
        /// placeholder and is forwarded to DtoVisualizer.
        /// </summary>
        [Parameter] public bool IsReadOnly { get; set; } = false;

        #endregion Parameters

        #region Fields

        /// <summary>
        /// Recomputed by SetupColours on every parameter update. It is either empty or a CSS
        /// background declaration.
        /// </summary>
        private string gStyle = "";

        /// <summary>
        /// Refreshed in OnParametersSet before each render, so BuildRenderTree sees the value for
        /// the current IntercomId and Scene.
        /// </summary>
        private bool isCommentary = false;

        /// <summary>
        /// Fixed SVG markup added verbatim as ItemIcon's child content when the commentary branch
        /// renders.
        /// </summary>
        private const string CommentaryIconSvg =
            "<svg viewBox=\"0 0 329 314\" version=\"1.1\" class=\"stroke-5\">" +
            "<path d=\"M274,233 L274,234 L273,235 L273,236 L272,237 L272,238 L271,239 L271,240 L270,241 L270,242 L268,244 L268,245 L266,247 L266,248 L265,249 L265,251 L266,251 L269,254 L270,254 L272,256 L273,256 L275,258 L276,258 L279,261 L280,261 L282,263 L283,263 L286,266 L287,266 L288,267 L289,267 L290,266 L290,265 L292,263 L292,262 L293,261 L293,260 L295,258 L295,257 L296,256 L296,255 L298,253 L298,252 L299,251 L299,250 L300,249 L300,248 L301,247 L301,245 L300,244 L299,244 L298,243 L297,243 L296,242 L295,242 L294,241 L293,241 L292,240 L290,240 L289,239 L288,239 L287,238 L286,238 L285,237 L284,237 L283,236 L282,236 L281,235 L280,235 L279,234 L278,234 L277,233 Z\"></path>\n                            " +
            "<path d=\"M50,232 L49,233 L48,233 L47,234 L46,234 L45,235 L44,235 L43,236 L42,236 L41,237 L39,237 L38,238 L37,238 L36,239 L35,239 L34,240 L33,240 L32,241 L31,241 L30,242 L29,242 L28,243 L27,243 L26,244 L25,244 L24,245 L25,246 L25,247 L26,248 L26,249 L27,250 L27,251 L28,252 L28,253 L30,255 L30,256 L31,257 L31,258 L33,260 L33,261 L34,262 L34,263 L36,265 L36,266 L38,266 L39,265 L40,265 L42,263 L43,263 L45,261 L46,261 L49,258 L50,258 L52,256 L53,256 L55,254 L56,254 L58,252 L59,252 L61,250 L61,249 L60,248 L60,247 L58,245 L58,244 L56,242 L56,241 L55,240 L55,239 L54,238 L54,237 L53,236 L53,235 L52,234 L52,233 L51,232 Z\"></path>\n                            " +
            "<path d=\"M286,191 L286,196 L285,197 L285,202 L284,203 L284,206 L283,207 L283,212 L286,212 L287,213 L290,213 L291,214 L294,214 L295,215 L297,215 L298,216 L301,216 L302,217 L305,217 L306,218 L309,218 L310,219 L311,219 L311,218 L312,217 L312,214 L313,213 L313,209 L314,208 L314,203 L315,202 L315,195 L316,194 L315,193 L308,193 L307,192 L293,192 L292,191 Z\"></path>\n                            " +
            "<path d=\"M30,191 L29,192 L18,192 L17,193 L11,193 L10,194 L10,195 L11,196 L11,202 L12,203 L12,208 L13,209 L13,213 L14,214 L14,217 L15,218 L18,218 L19,217 L22,217 L23,216 L25,216 L26,215 L29,215 L30,214 L33,214 L34,213 L37,213 L38,212 L40,212 L41,211 L43,211 L43,208 L42,207 L42,203 L41,202 L41,197 L40,196 L40,191 Z\"></path>\n                            " +
            "<path d=\"M310,140 L309,141 L307,141 L306,142 L303,142 L302,143 L299,143 L298,144 L295,144 L294,145 L292,145 L291,146 L288,146 L287,147 L284,147 L283,148 L283,151 L284,152 L284,156 L285,157 L285,162 L286,163 L286,168 L292,168 L293,167 L304,167 L305,166 L314,166 L315,165 L316,165 L315,164 L315,157 L314,156 L314,151 L313,150 L313,146 L312,145 L312,142 L311,141 L311,140 Z\"></path>\n                            " +
            "<path d=\"M15,140 L15,141 L14,142 L14,145 L13,146 L13,150 L12,151 L12,156 L11,157 L11,164 L10,165 L11,166 L22,166 L23,167 L35,167 L36,168 L40,168 L40,163 L41,162 L41,157 L42,156 L42,152 L43,151 L43,148 L42,147 L39,147 L38,146 L35,146 L34,145 L31,145 L30,144 L28,144 L27,143 L24,143 L23,142 L20,142 L19,141 L17,141 L16,140 Z\"></path>\n                            " +
            "<path d=\"M288,92 L286,94 L285,94 L282,97 L281,97 L279,99 L278,99 L276,101 L275,101 L272,104 L271,104 L269,106 L268,106 L265,109 L265,110 L266,111 L266,112 L268,114 L268,115 L270,117 L270,118 L271,119 L271,120 L272,121 L272,122 L273,123 L273,124 L274,125 L274,126 L277,126 L278,125 L279,125 L280,124 L281,124 L282,123 L283,123 L284,122 L286,122 L287,121 L288,121 L289,120 L290,120 L291,119 L292,119 L293,118 L294,118 L295,117 L296,117 L297,116 L298,116 L299,115 L301,115 L301,112 L300,111 L300,110 L299,109 L299,108 L298,107 L298,106 L296,104 L296,103 L295,102 L295,101 L293,99 L293,98 L292,97 L292,96 L290,94 L290,93 L289,92 Z\"></path>\n                            " +
            "<path d=\"M37,92 L36,93 L36,94 L34,96 L34,97 L32,99 L32,100 L31,101 L31,102 L29,104 L29,105 L28,106 L28,107 L27,108 L27,109 L26,110 L26,111 L25,112 L25,115 L27,115 L28,116 L29,116 L30,117 L31,117 L32,118 L33,118 L34,119 L35,119 L36,120 L37,120 L38,121 L39,121 L40,122 L41,122 L42,123 L44,123 L45,124 L46,124 L47,125 L48,125 L49,126 L52,126 L52,125 L53,124 L53,123 L54,122 L54,121 L55,120 L55,119 L56,118 L56,117 L58,115 L58,114 L59,113 L59,112 L61,110 L61,109 L58,106 L57,106 L55,104 L54,104 L51,101 L50,101 L48,99 L47,99 L45,97 L44,97 L41,94 L40,94 L38,92 Z\"></path>\n                            " +
            "<path d=\"M156,88 L155,89 L148,89 L147,90 L143,90 L142,91 L139,91 L138,92 L136,92 L135,93 L133,93 L132,94 L130,94 L129,95 L128,95 L127,96 L125,96 L124,97 L123,97 L122,98 L121,98 L120,99 L119,99 L117,101 L116,101 L115,102 L114,102 L112,104 L111,104 L108,107 L107,107 L103,111 L102,111 L95,118 L95,119 L90,124 L90,125 L88,127 L88,128 L86,130 L86,131 L84,133 L84,134 L83,135 L83,136 L82,137 L82,138 L81,139 L81,140 L80,141 L80,142 L79,143 L79,144 L78,145 L78,147 L77,148 L77,150 L76,151 L76,153 L75,154 L75,157 L74,158 L74,161 L73,162 L73,167 L72,168 L72,190 L73,191 L73,197 L74,198 L74,201 L75,202 L75,205 L76,206 L76,208 L77,209 L77,211 L78,212 L78,213 L79,214 L79,216 L80,217 L80,218 L81,219 L81,220 L82,221 L82,222 L83,223 L83,224 L84,225 L84,226 L86,228 L86,229 L88,231 L88,232 L90,234 L90,235 L95,240 L95,241 L102,248 L103,248 L107,252 L108,252 L111,255 L112,255 L114,257 L115,257 L116,258 L117,258 L118,259 L119,259 L121,261 L123,261 L124,262 L125,262 L126,263 L127,263 L128,264 L129,264 L130,265 L132,265 L133,266 L135,266 L136,267 L138,267 L139,268 L142,268 L143,269 L148,269 L149,270 L156,270 L157,271 L169,271 L170,270 L178,270 L179,269 L183,269 L184,268 L187,268 L188,267 L190,267 L191,266 L193,266 L194,265 L196,265 L197,264 L198,264 L199,263 L201,263 L202,262 L203,262 L204,261 L205,261 L206,260 L207,260 L208,259 L209,259 L211,257 L212,257 L214,255 L215,255 L217,253 L218,253 L222,249 L223,249 L233,239 L233,238 L237,234 L237,233 L239,231 L239,230 L241,228 L241,227 L242,226 L242,225 L244,223 L244,222 L245,221 L245,220 L246,219 L246,218 L247,217 L247,215 L248,214 L248,212 L249,211 L249,210 L250,209 L250,207 L251,206 L251,203 L252,202 L252,199 L253,198 L253,193 L254,192 L254,167 L253,166 L253,161 L252,160 L252,157 L251,156 L251,153 L250,152 L250,150 L249,149 L249,147 L248,146 L248,145 L247,144 L247,143 L246,142 L246,140 L245,139 L245,138 L244,137 L244,136 L242,134 L242,133 L241,132 L241,131 L239,129 L239,128 L237,126 L237,125 L236,124 L204,156 L187,139 L187,138 L218,107 L218,106 L217,106 L215,104 L214,104 L212,102 L211,102 L209,100 L208,100 L207,99 L206,99 L205,98 L204,98 L203,97 L202,97 L201,96 L199,96 L198,95 L197,95 L196,94 L194,94 L193,93 L191,93 L190,92 L188,92 L187,91 L184,91 L183,90 L179,90 L178,89 L171,89 L170,88 Z\"></path>\n                            " +
            "<path d=\"M251,55 L248,58 L248,59 L246,61 L246,62 L244,64 L244,65 L242,67 L242,68 L239,71 L239,72 L237,74 L237,75 L235,77 L235,79 L237,81 L238,81 L242,85 L243,85 L249,91 L251,91 L271,71 L262,62 L261,62 L257,58 L256,58 L253,55 Z\"></path>\n                            " +
            "<path d=\"M73,55 L70,58 L69,58 L65,62 L64,62 L55,71 L75,91 L77,91 L83,85 L84,85 L88,81 L89,81 L91,79 L91,77 L89,75 L89,74 L87,72 L87,71 L84,68 L84,67 L82,65 L82,64 L80,62 L80,61 L77,58 L77,57 L75,55 Z\"></path>\n                            " +
            "<path d=\"M203,32 L203,33 L202,34 L202,37 L201,38 L201,41 L200,42 L200,44 L199,45 L199,48 L198,49 L198,52 L197,53 L197,56 L196,57 L196,60 L197,61 L199,61 L200,62 L202,62 L203,63 L205,63 L206,64 L208,64 L209,65 L210,65 L211,66 L213,66 L214,67 L215,67 L215,66 L216,65 L216,64 L217,63 L217,62 L218,61 L218,60 L219,59 L219,58 L220,57 L220,56 L221,55 L221,53 L222,52 L222,51 L223,50 L223,49 L224,48 L224,47 L225,46 L225,45 L226,44 L226,43 L227,42 L227,40 L226,40 L225,39 L224,39 L223,38 L221,38 L220,37 L219,37 L218,36 L216,36 L215,35 L213,35 L212,34 L210,34 L209,33 L207,33 L206,32 Z\"></path>\n                            " +
            "<path d=\"M120,32 L119,33 L117,33 L116,34 L114,34 L113,35 L111,35 L110,36 L108,36 L107,37 L106,37 L105,38 L103,38 L102,39 L101,39 L100,40 L99,40 L99,42 L100,43 L100,44 L101,45 L101,46 L102,47 L102,48 L103,49 L103,50 L104,51 L104,52 L105,53 L105,55 L106,56 L106,57 L107,58 L107,59 L108,60 L108,61 L109,62 L109,63 L110,64 L110,65 L111,66 L111,67 L112,67 L113,66 L115,66 L116,65 L117,65 L118,64 L120,64 L121,63 L123,63 L124,62 L126,62 L127,61 L129,61 L130,60 L130,57 L129,56 L129,53 L128,52 L128,49 L127,48 L127,46 L126,45 L126,42 L125,41 L125,38 L124,37 L124,34 L123,33 L123,32 Z\"></path>\n                            " +
            "<path d=\"M155,26 L154,27 L150,27 L150,30 L151,31 L151,42 L152,43 L152,53 L153,54 L153,56 L173,56 L173,54 L174,53 L174,42 L175,41 L175,31 L176,30 L176,27 L171,27 L170,26 Z\"></path></svg>";

        #endregion Fields

        #region Mehods

        /// <summary>
        /// Sequence numbers are literal constants, and no two branches share one. This lets
        /// Blazor's diff match frames when a key switches between the empty, commentary and
        /// visualizer bodies. Every branch closes exactly the elements it opens, so the final
        /// CloseElement matches the root div.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "dropzone", "can-drop");
            builder.AddAttribute(2, "data-type", "Key");
            builder.AddAttribute(3, "data-index", Index);
            builder.AddAttribute(4, "style", IsReadOnly ? "pointer-events: none;" : "");
            // The handler is bound with this component as receiver, so the component re-renders
            // after OnDrop completes.
            builder.AddAttribute<DragEventArgs>(5, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, OnDrop));

            // Empty bodies are checked in order and on-air comes first, so an on-air slot shows ON
            // AIR even when IsInvalid is true.
            if (Data == null)
            {
                if (IsOnAir == true)
                {
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "absolute inset-0 flex justify-center items-center z-1 border-2 bg-dashboard-background border-red-700");
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "absolute inset-0 grid items-center content-center w-[90px] h-[50px] z-10");
                    builder.AddMarkupContent(10, "<span class=\"text-red-700 whitespace-nowrap text-center\">ON AIR</span>");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (IsInvalid != true)
                {
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "absolute inset-0 flex justify-center items-center z-1 border-2 border-dashed bg-dashboard-background border-dashboard-item");
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "absolute inset-0 grid items-center content-center w-[90px] h-[50px] z-10");
                    // Read-only slots keep the dashed frame but drop the "+" hint.
                    if (!IsReadOnly)
                    {
                        builder.AddMarkupContent(15, "<span class=\"text-white whitespace-nowrap text-center\">+</span>");
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "absolute inset-0 flex justify-center items-center z-5 bg-dashboard-background border-dashboard-item");
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "bg-red-200 absolute inset-0 grid content-center w-[90px] h-[50px] z-10");
                    builder.AddMarkupContent(20, "<span class=\"text-white whitespace-nowrap text-center\">!</span>");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else if (L == RoleTL.Enabled && T == RoleTL.Disabled && isCommentary)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "style", "width:90px; height:100px; position: relative; display: flex; flex-direction: column; justify-content: center; align-items: center;");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "w-full h-full justify-center items-center");
                builder.OpenComponent<ItemIcon>(25);
                builder.AddComponentParameter(26, "IsSelected", IsSelected);
                builder.AddComponentParameter(27, "HideAccents", true);
                builder.AddComponentParameter(28, "BackgroundColour", BackgroundColour);
                builder.AddComponentParameter(29, "ForegroundColour", ForegroundColour);
                // The icon markup is passed as a RenderFragment, so ItemIcon renders it inside its
                // own frame with the given colours and accents hidden.
                builder.AddAttribute(30, "ChildContent", (RenderFragment)(iconBuilder =>
                {
                    iconBuilder.AddMarkupContent(31, CommentaryIconSvg);
                }));
                builder.CloseComponent();
                builder.CloseElement();
                // Emits literal whitespace text between the icon wrapper and the label container.
                builder.AddMarkupContent(32, "\n                ");
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "style", "width:100%; height:50%; display: flex; justify-content: center; align-items: center; position: absolute; bottom: 0;");
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "text-center");
                // For example, ForegroundColour "#ffffff" gives "color: #ffffff;margin-top:
                // -20px;", and the negative margin pulls the label up within the lower-half
                // container.
                builder.AddAttribute(37, "style", "color: " + ForegroundColour + ";margin-top: -20px;");
                builder.AddContent(38, Label);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // This is the generic body: DtoVisualizer renders whatever data object is
                // assigned, with Label passed as LabelOverride.
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "absolute inset-0 flex justify-center items-center z-5 bg-dashboard-background border-dashboard-item");
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "absolute inset-0 grid content-center w-[90px] h-[50px] z-10");
                builder.OpenComponent<DtoVisualizer>(43);
                builder.AddComponentParameter(44, "IsReadOnly", IsReadOnly);
                builder.AddComponentParameter(45, "Data", Data);
                builder.AddComponentParameter(46, "IsSelected", IsSelected);
                builder.AddComponentParameter(47, "LabelOverride", Label);
                builder.AddComponentParameter(48, "BackgroundColour", BackgroundColour);
                builder.AddComponentParameter(49, "ForegroundColour", ForegroundColour);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The number overlay appears only on empty slots. Assigned keys show the visualizer or
            // the commentary label instead.
            if (Data == null)
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "absolute text-dashboard-item inset-0 z-10 text-xs p-1 text-white");
                // Index > 0 is false for null, so a null Index, zero or any negative other than
                // -10 leaves the overlay div empty. For example, Index 3 prints "3" and Index -10
                // prints PGM.
                if (Index > 0)
                {
                    builder.OpenElement(52, "span");
                    builder.AddContent(53, Index);
                    builder.CloseElement();
                }
                else if (Index == -10)
                {
                    builder.AddMarkupContent(54, "<span>PGM</span>");
                }
                builder.CloseElement();
            }

            // Closes the root div that carries the dropzone attributes and the drop handler.
            builder.CloseElement();
        }

        // It Handles the Lifecycle of the Component
        protected override void OnParametersSet()
        {
            // Runs on every parameter update before BuildRenderTree, so the colour style tracks
            // IsSelected and BackgroundColour.
            SetupColours();

            // Looks up the intercom for this key's IntercomId within Scene from the data service's
            // data. A null result is handled on the next line.
            Shared.Dtos.Intercom intercom = dataService.Data.Intercoms.GetIntercom(IntercomId, Scene);

            // A missing intercom counts as non-commentary, and only Type 7 enables the commentary
            // body.
            isCommentary = (intercom != null && intercom.Type == 7);
        }

        /// <summary>
        /// Selection wins over colour. With BackgroundColour "#336699", IsSelected true gives ""
        /// and IsSelected false gives "background:#336699;". A null or empty colour gives "".
        /// </summary>
        private void SetupColours()
        {
            if (IsSelected)
            {
                gStyle = "";
                return;
            }

            if (!string.IsNullOrEmpty(BackgroundColour))
            {
                gStyle = $"background:{BackgroundColour};";
                return;
            }

            gStyle = "";
        }

        public async Task OnDrop(DragEventArgs e)
        {
            // An on-air key rejects drops outright, and the service is not called, so no result
            // (not even null) is reported for this drop.
            if (IsOnAir is not null && IsOnAir == true)
            {
                return;
            }

            // Builds the DTO from the key's current parameters rather than from the drag payload.
            // AssignmentId comes from Data.Id and is null for an empty slot, while Type is derived
            // from Data by the shared Key DTO.
            Infinity.Shared.Dtos.Key key = new Infinity.Shared.Dtos.Key()
            {
                Index = Index,
                IntercomId = IntercomId,
                SceneId = Scene,
                AssignmentId = Data == null ? null : Data.Id,
                Type = Infinity.Shared.Dtos.Key.DtoToKeyType(Data),
                ActiveIso = ActiveIso,
                BackgroundColour = BackgroundColour,
                ForegroundColour = ForegroundColour,
                T = T,
                L = L,
                Label = Label,
                LatchTalkDisabled = LatchTalkDisabled,
                LatchListenDisabled = LatchListenDisabled,
                VoxAuto = VoxAuto,
            };

            // Awaited, so an exception from the service surfaces in this event handler.
            await dragDropService.Dropped(key);
        }

        public async Task OnDropCancel()
        {
            // Reports a cancelled drop through the same Dropped call, using null as the marker.
            await dragDropService.Dropped(null);
        }

        #endregion Mehods
    }
}
