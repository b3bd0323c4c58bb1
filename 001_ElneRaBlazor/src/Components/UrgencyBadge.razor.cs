/*
 * Shows how old an order is as a colored badge with a label, a minutes:seconds counter and the
 * item count, refreshed every second by a timer. Color and label come from the first urgency level
 * whose MaxMinutes is at least the elapsed minutes. The order of Config.Levels therefore decides
 * which level wins.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Linq;
using System.Threading;
using ElneRa.Blazor.Dtos;
using ElneRa.Shared;


namespace ElneRa.Blazor.Components
{
    public class UrgencyBadge : ComponentBase, IDisposable
    {
        [Parameter] public KitchenOrder Order { get; set; } = default!;
        [Parameter] public UrgencyConfigDto Config { get; set; } = default!;
        [Parameter] public int TotalItems { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Nothing is drawn while Order or Config is missing or the config is disabled.
            if (Order != null && Config != null && Config.IsEnabled)
            {
                __builder.OpenElement(0, "span");
                __builder.AddAttribute(1, "class", "urgency-badge float-start");
                __builder.AddAttribute(2, "style", "height:40px;background-color:" + Color);
                __builder.AddMarkupContent(3, "\r\n        ⏱ ");
                __builder.AddContent(4, Label);
                __builder.AddContent(5, " (");
                __builder.AddContent(6, ElapsedText);
                __builder.AddMarkupContent(7, ")\r\n        ");
                __builder.OpenElement(8, "span");
                __builder.AddAttribute(9, "class", "float-end badge text-bg-dark");
                __builder.AddContent(10, "Items: ");
                __builder.AddContent(11, TotalItems);
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        private System.Threading.Timer? _timer;
        private int _tickCounter;

        private string Color => ResolveColor();
        private string Label => ResolveLabel();
        private string ElapsedText => ResolveElapsed();

        protected override void OnInitialized()
        {
            if (Order != null)
            {
                // The timer is created only if Order is set at initialization. It fires at once
                // and then every second, on a pool thread, so InvokeAsync moves each re-render
                // onto the renderer's context.
                _timer = new Timer(_ =>
                {
                    _tickCounter++;

                    // Update timer every second
                    InvokeAsync(StateHasChanged);

                    // Every 15s, also re-evaluate urgency level/color (optional)
                    if (_tickCounter % 15 == 0)
                    {
                        InvokeAsync(StateHasChanged);
                    }
                }, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
            }
        }

        private string ResolveColor()
        {
            if (Order == null || Config == null)
                return "#3906c7"; // default

            var elapsed = (DateTime.Now - Order.TimePlaced).TotalMinutes;

            // With levels of MaxMinutes 5 and 10 in that order, 7 minutes matches the second
            // level. At 12 minutes none match, so DefaultColor is used, or the fixed fallback if
            // that is null too.
            var level = Config.Levels?
                .FirstOrDefault(l => elapsed <= l.MaxMinutes);

            return level?.Color ?? Config.DefaultColor ?? "#3906c7";
        }

        private string ResolveLabel()
        {
            if (Order == null || Config == null)
                return "Unknown";

            var elapsed = (DateTime.Now - Order.TimePlaced).TotalMinutes;

            var level = Config.Levels?
                .FirstOrDefault(l => elapsed <= l.MaxMinutes);

            // An order older than every level gets the label Unknown.
            return level?.Label ?? "Unknown";
        }

        private string ResolveElapsed()
        {
            if (Order == null) return string.Empty;

            var span = DateTime.Now - Order.TimePlaced;
            // Whole minutes do not wrap at 60: 65 minutes 30 seconds shows as 65:30, and 3 minutes
            // 7 seconds as 03:07.
            return $"{(int)span.TotalMinutes:D2}:{span.Seconds:D2}";
        }

        /// <summary>
        /// Stops the timer so it no longer triggers renders after the component is removed.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
