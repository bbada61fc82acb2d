// The functions the Infinity client calls through IJSRuntime / IJSInProcessRuntime.

(function () {
    "use strict";

    // ---- cookies ------------------------------------------------------------------------------

    // days: a number of days, or "session" / nothing for a cookie that ends with the browser session
    function setCookie(name, value, days) {
        var expires = "";
        if (typeof days === "number" || (typeof days === "string" && days !== "" && !isNaN(days))) {
            var date = new Date();
            date.setTime(date.getTime() + Number(days) * 24 * 60 * 60 * 1000);
            expires = "; expires=" + date.toUTCString();
        }
        document.cookie = name + "=" + encodeURIComponent(value ?? "") + expires + "; path=/; SameSite=Lax";
    }

    function getCookie(name) {
        var prefix = name + "=";
        var parts = document.cookie.split(";");
        for (var i = 0; i < parts.length; i++) {
            var part = parts[i].trim();
            if (part.indexOf(prefix) === 0) {
                return decodeURIComponent(part.substring(prefix.length));
            }
        }
        return null;
    }

    function deleteCookie(name) {
        document.cookie = name + "=; expires=Thu, 01 Jan 1970 00:00:00 GMT; path=/";
    }

    window.cookieInterop = { setCookie: setCookie, getCookie: getCookie, deleteCookie: deleteCookie };
    window.setCookie = setCookie;

    // ---- windows and files --------------------------------------------------------------------

    window.blazorOpen = function (url, target) {
        window.open(url, target || "_blank");
    };

    function download(fileName, content, mime) {
        var blob = new Blob([content ?? ""], { type: mime || "application/octet-stream" });
        var url = URL.createObjectURL(blob);
        var a = document.createElement("a");
        a.href = url;
        a.download = fileName;
        document.body.appendChild(a);
        a.click();
        a.remove();
        setTimeout(function () { URL.revokeObjectURL(url); }, 1000);
    }

    window.downloadFile = function (content, mime, fileName) {
        download(fileName, content, mime);
    };

    window.saveAsFile = function (fileName, content) {
        download(fileName, content, "application/octet-stream");
    };

    // Lets the user pick a JSON file and hands its text to the component's UploadJsonFromJs.
    window.showFileDialog = function (dotNetRef) {
        var input = document.createElement("input");
        input.type = "file";
        input.accept = ".json,application/json";
        input.onchange = function () {
            var file = input.files && input.files[0];
            if (!file) {
                return;
            }
            file.text().then(function (text) {
                return dotNetRef.invokeMethodAsync("UploadJsonFromJs", text);
            });
        };
        input.click();
    };

    // Clicks the Dashboard page's hidden InputFile; its OnChange raises Dashboard.OnBrowserChanged.
    window.openFileDialog = function () {
        var input = document.getElementById("fileInput");
        if (input) {
            input.click();
        }
        return "";
    };

    // ---- colour picker (ColourPicker dialog) --------------------------------------------------

    var picker = { canvas: null, colour: "#ffffff", x: -1, y: -1 };
    var swatchHeight = 50;
    var greyWidth = 40;

    function toHex(r, g, b) {
        return "#" + [r, g, b].map(function (v) { return v.toString(16).padStart(2, "0"); }).join("");
    }

    function drawPicker() {
        var canvas = picker.canvas;
        if (!canvas || !canvas.isConnected) {
            return;
        }
        var ctx = canvas.getContext("2d", { willReadFrequently: true });
        var w = canvas.width - greyWidth;
        var h = canvas.height - swatchHeight;

        // hue left to right, white at the top, full colour in the middle, black at the bottom
        var hue = ctx.createLinearGradient(0, 0, w, 0);
        for (var i = 0; i <= 6; i++) {
            hue.addColorStop(i / 6, "hsl(" + (i * 60) + ", 100%, 50%)");
        }
        ctx.fillStyle = hue;
        ctx.fillRect(0, 0, w, h);
        var light = ctx.createLinearGradient(0, 0, 0, h);
        light.addColorStop(0, "rgba(255,255,255,1)");
        light.addColorStop(0.5, "rgba(255,255,255,0)");
        light.addColorStop(0.5, "rgba(0,0,0,0)");
        light.addColorStop(1, "rgba(0,0,0,1)");
        ctx.fillStyle = light;
        ctx.fillRect(0, 0, w, h);

        // greys on the right
        var grey = ctx.createLinearGradient(0, 0, 0, h);
        grey.addColorStop(0, "#ffffff");
        grey.addColorStop(1, "#000000");
        ctx.fillStyle = grey;
        ctx.fillRect(w, 0, greyWidth, h);

        // the current colour along the bottom
        ctx.fillStyle = picker.colour;
        ctx.fillRect(0, h, canvas.width, swatchHeight);

        if (picker.x >= 0 && picker.y >= 0) {
            ctx.lineWidth = 2;
            ctx.strokeStyle = "#000000";
            ctx.beginPath();
            ctx.arc(picker.x, picker.y, 6, 0, 2 * Math.PI);
            ctx.stroke();
            ctx.strokeStyle = "#ffffff";
            ctx.beginPath();
            ctx.arc(picker.x, picker.y, 8, 0, 2 * Math.PI);
            ctx.stroke();
        }
    }

    function pickAt(x, y) {
        var canvas = picker.canvas;
        var h = canvas.height - swatchHeight;
        x = Math.max(0, Math.min(canvas.width - 1, x));
        y = Math.max(0, Math.min(h - 1, y));
        picker.x = -1;
        drawPicker();
        var ctx = canvas.getContext("2d", { willReadFrequently: true });
        var p = ctx.getImageData(x, y, 1, 1).data;
        picker.colour = toHex(p[0], p[1], p[2]);
        picker.x = x;
        picker.y = y;
        drawPicker();
    }

    // Places the marker where a colour of that hue and lightness sits (greys in the right-hand strip).
    function placeMarker(hex) {
        var canvas = picker.canvas;
        var m = /^#?([0-9a-f]{2})([0-9a-f]{2})([0-9a-f]{2})$/i.exec(hex || "");
        if (!canvas || !m) {
            picker.x = -1;
            return;
        }
        var r = parseInt(m[1], 16) / 255, g = parseInt(m[2], 16) / 255, b = parseInt(m[3], 16) / 255;
        var max = Math.max(r, g, b), min = Math.min(r, g, b);
        var l = (max + min) / 2;
        var w = canvas.width - greyWidth;
        var h = canvas.height - swatchHeight;
        if (max === min) {
            picker.x = w + greyWidth / 2;
            picker.y = (1 - l) * (h - 1);
            return;
        }
        var d = max - min, hue;
        if (max === r) {
            hue = ((g - b) / d + (g < b ? 6 : 0)) * 60;
        } else if (max === g) {
            hue = ((b - r) / d + 2) * 60;
        } else {
            hue = ((r - g) / d + 4) * 60;
        }
        picker.x = hue / 360 * (w - 1);
        picker.y = (1 - l) * (h - 1);
    }

    window.showColourPicker = function (canvasId, colour) {
        var canvas = document.getElementById(canvasId);
        if (!canvas) {
            return;
        }
        picker.canvas = canvas;
        picker.colour = colour || "#ffffff";
        placeMarker(picker.colour);
        drawPicker();

        var dragging = false;
        function position(e) {
            var rect = canvas.getBoundingClientRect();
            return {
                x: Math.round((e.clientX - rect.left) * canvas.width / rect.width),
                y: Math.round((e.clientY - rect.top) * canvas.height / rect.height)
            };
        }
        canvas.addEventListener("mousedown", function (e) {
            var p = position(e);
            if (p.y < canvas.height - swatchHeight) {
                dragging = true;
                pickAt(p.x, p.y);
            }
        });
        canvas.addEventListener("mousemove", function (e) {
            if (dragging) {
                var p = position(e);
                pickAt(p.x, p.y);
            }
        });
        window.addEventListener("mouseup", function () { dragging = false; });
    };

    window.setColorFromHexCode = function (hex) {
        picker.colour = hex;
        placeMarker(hex);
        drawPicker();
    };

    window.getCurrentColor = function () {
        return picker.colour;
    };

    // ---- layout (VirtualList, ScalingText, Terminal) ------------------------------------------

    var resizeCallbacks = [];
    var resizePending = false;

    window.resizeListener = {
        // calls the component's [JSInvokable] OnBrowserResize whenever the window changes size
        registerResizeCallback: function (dotNetRef) {
            resizeCallbacks.push(dotNetRef);
        }
    };

    window.addEventListener("resize", function () {
        if (resizePending) {
            return;
        }
        resizePending = true;
        requestAnimationFrame(function () {
            resizePending = false;
            resizeCallbacks.slice().forEach(function (ref) {
                ref.invokeMethodAsync("OnBrowserResize").catch(function () {
                    // the component is gone
                    resizeCallbacks.splice(resizeCallbacks.indexOf(ref), 1);
                });
            });
        });
    });

    window.getScrollOffset = function (element) {
        return element ? element.scrollTop : 0;
    };

    window.getBoundingRect = function (element) {
        if (!element || !element.getBoundingClientRect) {
            return null;
        }
        var r = element.getBoundingClientRect();
        return { x: r.x, y: r.y, width: r.width, height: r.height, top: r.top, right: r.right, bottom: r.bottom, left: r.left };
    };

    // Shrinks the element's font until its text fits inside its parent (the element's own class
    // keeps it on one line when allowLineBreak is false).
    window.autoSizeText = function (element, allowLineBreak) {
        var parent = element && element.parentElement;
        if (!parent || parent.clientWidth === 0) {
            return;
        }
        element.style.fontSize = "";
        var size = parseFloat(getComputedStyle(element).fontSize);
        var margin = 8;
        while (size > 8 &&
            (element.scrollWidth + margin > parent.clientWidth || element.offsetHeight + margin > parent.clientHeight)) {
            size -= 1;
            element.style.fontSize = size + "px";
        }
    };

    window.focusInput = function (elementId) {
        var element = document.getElementById(elementId);
        if (element) {
            element.focus();
        }
    };

    // ---- audio (AudioService) -----------------------------------------------------------------

    // A chunk is base64 of Livewire RTP payloads: 24-bit big-endian PCM, 48 kHz, two interleaved channels.
    var audio = { context: null, nextTime: 0 };
    var sampleRate = 48000;
    var channels = 2;

    window.audioInterop = {
        playAudioChunk: function (base64) {
            if (!audio.context) {
                audio.context = new AudioContext({ sampleRate: sampleRate });
            }
            var ctx = audio.context;
            if (ctx.state === "suspended") {
                ctx.resume();
            }

            var bytes = Uint8Array.from(atob(base64), function (c) { return c.charCodeAt(0); });
            var frames = Math.floor(bytes.length / (3 * channels));
            if (frames === 0) {
                return;
            }
            var buffer = ctx.createBuffer(channels, frames, sampleRate);
            var data = [];
            for (var c = 0; c < channels; c++) {
                data.push(buffer.getChannelData(c));
            }
            var i = 0;
            for (var f = 0; f < frames; f++) {
                for (c = 0; c < channels; c++) {
                    var v = (bytes[i] << 16) | (bytes[i + 1] << 8) | bytes[i + 2];
                    if (v & 0x800000) {
                        v -= 0x1000000;
                    }
                    data[c][f] = v / 8388608;
                    i += 3;
                }
            }

            var source = ctx.createBufferSource();
            source.buffer = buffer;
            source.connect(ctx.destination);
            var start = Math.max(audio.nextTime, ctx.currentTime + 0.05);
            source.start(start);
            audio.nextTime = start + buffer.duration;
        }
    };
})();
