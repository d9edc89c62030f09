// Functions called from C# through IJSRuntime, plus the window scroll/resize listeners
// that call back into the static [JSInvokable] methods of Website.Client.Services.ScrollListener.
(function () {
    "use strict";

    var ASSEMBLY = "Website.Client";

    function byId(id) {
        return id ? document.getElementById(id) : null;
    }

    // Calls a static [JSInvokable] method; does nothing until Blazor has started.
    function callDotNet(method, arg) {
        if (!window.DotNet) return;
        try {
            var p = window.DotNet.invokeMethodAsync(ASSEMBLY, method, arg);
            if (p && p.catch) p.catch(function () { });
        } catch (e) {
            // Blazor not started yet (no call dispatcher): ignore.
        }
    }

    function download(fileName, blob) {
        var url = URL.createObjectURL(blob);
        var a = document.createElement("a");
        a.href = url;
        a.download = fileName;
        a.style.display = "none";
        document.body.appendChild(a);
        a.click();
        a.remove();
        setTimeout(function () { URL.revokeObjectURL(url); }, 1000);
    }

    // Scroll position of an element so that `el` is at the left edge of `container`.
    function leftOf(el, container) {
        return el.getBoundingClientRect().left - container.getBoundingClientRect().left + container.scrollLeft;
    }

    window.focusElement = function (id) {
        var el = byId(id);
        if (el) el.focus();
    };

    // {width, height} of the viewport, {left, top} = the window's scroll offsets.
    window.getBrowserDims = function () {
        return {
            width: window.innerWidth,
            height: window.innerHeight,
            left: window.scrollX || window.pageXOffset || 0,
            top: window.scrollY || window.pageYOffset || 0
        };
    };

    window.getElementDims = function (id) {
        var el = byId(id);
        if (!el) return { width: 0, height: 0, left: 0, top: 0 };
        var r = el.getBoundingClientRect();
        return { width: r.width, height: r.height, left: r.left, top: r.top };
    };

    window.getInnerText = function (id) {
        var el = byId(id);
        return (el && el.innerText) || "";
    };

    window.openInNewTab = function (url) {
        window.open(url, "_blank", "noopener");
    };

    window.scrollToElement = function (id) {
        var el = byId(id);
        if (el) el.scrollIntoView({ block: "nearest", inline: "nearest" });
    };

    // Zoom overlay: scroll the images container (the element's parent) straight to the image.
    window.zoomScroll = function (elementId, smooth) {
        var el = byId(elementId);
        if (!el || !el.parentElement) return;
        var c = el.parentElement;
        c.scrollTo({ left: leftOf(el, c), behavior: smooth ? "smooth" : "auto" });
    };

    // Zoom overlay: animate the container's horizontal scroll to the image over `duration` ms.
    window.zoomScroll2 = function (elementId, containerId, duration) {
        var el = byId(elementId), c = byId(containerId);
        if (!el || !c) return;
        var from = c.scrollLeft, to = leftOf(el, c), start = null;
        duration = duration || 300;
        function step(t) {
            if (start === null) start = t;
            var k = Math.min((t - start) / duration, 1);
            k = k < 0.5 ? 2 * k * k : 1 - Math.pow(-2 * k + 2, 2) / 2; // ease in-out
            c.scrollLeft = from + (to - from) * k;
            if (k < 1) requestAnimationFrame(step);
        }
        requestAnimationFrame(step);
    };

    window.resetScroll = function (containerId) {
        var el = byId(containerId);
        if (!el) return;
        el.scrollLeft = 0;
        el.scrollTop = 0;
    };

    window.saveLocalFile = function (fileName, text) {
        download(fileName, new Blob([text == null ? "" : text], { type: "text/plain;charset=utf-8" }));
    };

    window.saveAsFile = function (fileName, base64) {
        var bin = atob(base64 || "");
        var bytes = new Uint8Array(bin.length);
        for (var i = 0; i < bin.length; i++) bytes[i] = bin.charCodeAt(i);
        download(fileName, new Blob([bytes], { type: "application/octet-stream" }));
    };

    // ---------------------------------------------------------------------------------
    // Dealer map. STAND-IN for a real map library (no tiles, no projection): pins are
    // plain absolutely-positioned markers inside #myMap, placed by scaling latitude and
    // longitude into the box. Replace loadMap/clearPins/addPins when a map library is added.
    // ---------------------------------------------------------------------------------
    var mapPins = [];

    function mapBox() {
        var map = byId("myMap");
        if (!map) return null;
        map.style.position = "relative";
        map.style.overflow = "hidden";
        if (!map.style.height) map.style.height = "500px";
        if (!map.style.background) map.style.background = "#e6edf3";
        return map;
    }

    function pinValue(p, name) {
        var v = p[name];
        return v !== undefined ? v : p[name.charAt(0).toUpperCase() + name.slice(1)];
    }

    function drawPins() {
        var map = mapBox();
        if (!map) return;
        map.querySelectorAll(".map-pin").forEach(function (m) { m.remove(); });
        var lats = mapPins.map(function (p) { return +pinValue(p, "latitude"); });
        var lons = mapPins.map(function (p) { return +pinValue(p, "longitude"); });
        var minLat = Math.min.apply(null, lats), maxLat = Math.max.apply(null, lats);
        var minLon = Math.min.apply(null, lons), maxLon = Math.max.apply(null, lons);
        mapPins.forEach(function (p, i) {
            // 5%..95% of the box; north at the top. A single pin (or zero range) sits in the middle.
            var x = maxLon > minLon ? 5 + 90 * (lons[i] - minLon) / (maxLon - minLon) : 50;
            var y = maxLat > minLat ? 5 + 90 * (maxLat - lats[i]) / (maxLat - minLat) : 50;
            var pin = document.createElement("div");
            pin.className = "map-pin";
            pin.title = pinValue(p, "title") || "";
            pin.style.cssText = "position:absolute;width:14px;height:14px;margin:-7px 0 0 -7px;" +
                "border-radius:50%;border:2px solid #fff;box-shadow:0 1px 3px rgba(0,0,0,.5);cursor:pointer;" +
                "left:" + x + "%;top:" + y + "%;background:" + (pinValue(p, "color") || "#5995ED");
            pin.addEventListener("click", function () { callDotNet("MapPinClick", pinValue(p, "id")); });
            map.appendChild(pin);
        });
    }

    window.loadMap = function () {
        mapBox();
        drawPins();
    };

    window.clearPins = function () {
        mapPins = [];
        drawPins();
    };

    window.addPins = function (pins) {
        mapPins = mapPins.concat(pins || []);
        drawPins();
    };

    // ---------------------------------------------------------------------------------
    // Window listeners -> ScrollListener.Scroll / ScrollListener.Resize (debounced).
    // ---------------------------------------------------------------------------------
    var resizeTimer = null;

    window.addEventListener("scroll", function () {
        callDotNet("Scroll", window.getBrowserDims());
    }, { passive: true });

    window.addEventListener("resize", function () {
        clearTimeout(resizeTimer);
        resizeTimer = setTimeout(function () {
            callDotNet("Resize", window.getBrowserDims());
        }, 250);
    });
})();
