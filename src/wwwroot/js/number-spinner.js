// ES module imported by Shared/NumberSpinner.razor.cs.
// setAttributes(divId, spanId): sizes the spinner box to the height of one number line
// (so only one of its two stacked spans shows) and returns that height in px (0 if missing).
export function setAttributes(divId, spanId) {
    const div = document.getElementById(divId);
    const span = document.getElementById(spanId);
    if (!div || !span) return 0;
    const lineHeight = span.getBoundingClientRect().height;
    if (lineHeight > 0) {
        div.style.height = lineHeight + "px";
        div.style.setProperty("--spinner-line-height", lineHeight + "px");
    }
    return lineHeight;
}
