/*
 * Animates a change of number using two spans: one holds the old value and one the new. The first
 * parameter set records Number as the old value and wires up a one-shot 150 ms timer. Each later
 * set stores Number as the new value, adds the animation class and starts the timer. When the
 * timer fires, the new value becomes the old one, the class is dropped and the component
 * re-renders. After every render, a lazily imported JavaScript module gets the container id and
 * the first span id.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Timer = System.Timers.Timer;

namespace Website.Client.Shared {
    public class NumberSpinner : ComponentBase, IAsyncDisposable {
        /// <summary>
        /// Index 0 is the value shown before a change and index 1 the incoming value; index 1 stays
        /// zero until the first change.
        /// </summary>
        private decimal[] numbers = new decimal[2];
        private bool firstRun = true;

        [Parameter] public decimal Number { get; set; }
        [Parameter] public string NumberFormat { get; set; }
        [Parameter] public string NumberPrefix { get; set; }
        [Parameter] public string NumberStyle { get; set; }

        private string animStyle = "number-spinner-animate";
        private string anim = string.Empty;

        private Timer animTimer = new Timer(150);
        private Task<IJSObjectReference> module;
        private string divId = Helpers.Base64Guid();
        private string[] spanIds = new string[] { Helpers.Base64Guid(), Helpers.Base64Guid() };
        private float lineHeight;

        private Task<IJSObjectReference> Module {
            // Imports the module on first access and reuses the same task after that, so the
            // script loads once per component.
            get => module ??= js.InvokeAsync<IJSObjectReference>("import", "./js/number-spinner.js").AsTask();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "number-spinner-container " + NumberStyle);
            builder.AddAttribute(2, "id", divId);
            builder.AddAttribute(3, "b-6k8gqu97iv");
            for (int i = 0; i < 2; i++) {
                builder.OpenElement(4, "span");
                builder.AddAttribute(5, "class", "number-spinner-span " + anim);
                builder.AddAttribute(6, "id", spanIds[i]);
                builder.AddAttribute(7, "b-6k8gqu97iv");
                // Builds a composite format from the prefix and NumberFormat; for example, prefix
                // "$" with format "N2" renders 1234.5 as "$1,234.50" under an en-US culture.
                builder.AddContent(8, string.Format("{0}{1:" + NumberFormat + "}", NumberPrefix, numbers[i]));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        protected override async Task OnParametersSetAsync() {
            if (firstRun) {
                numbers[0] = Number;
                firstRun = false;
                animTimer.AutoReset = false;
                animTimer.Elapsed += AnimTimerElapsed;
            }
            else {
                numbers[1] = Number;
                anim = animStyle;
                animTimer.Start();
            }
        }

        private void AnimTimerElapsed(object s, EventArgs e) {
            anim = string.Empty;
            numbers[0] = numbers[1];
            animTimer.Stop();
            this.StateHasChanged();
        }

        protected override void OnAfterRender(bool firstRender) {
            this.SetAttributes();
        }

        private async Task SetAttributes() {
            lineHeight = await (await Module).InvokeAsync<float>("setAttributes", divId, spanIds[0]);
        }

        public async ValueTask DisposeAsync() {
            animTimer.Dispose();
            // Disposes the module only if it was imported, since reading Module here would trigger
            // an import.
            if (module is not null) {
                await (await module).DisposeAsync();
            }
        }

        [Inject] private IJSRuntime js { get; set; }
    }
}
