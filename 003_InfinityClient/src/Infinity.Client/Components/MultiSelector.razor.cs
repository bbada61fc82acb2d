/*
 * Generic selector over a list of values. Clicking one sets Value and reports it through
 * ValueChanged for two-way binding.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;

namespace Infinity.Client.Components
{
    public partial class MultiSelector<T> : ComponentBase
    {
        [Parameter]
        public List<T> Values { get; set; } = new();
        [Parameter]
        public T Value { get; set; }
        [Parameter]
        public EventCallback<T> ValueChanged { get; set; }
        [Parameter]
        public string? ValueSuffix { get; set; }

        private void OnClick(T value, MouseEventArgs e)
        {
            // Set locally first, so the selection shows even if the parent does not bind
            // ValueChanged.
            Value = value;
            // The callback is started but not awaited.
            ValueChanged.InvokeAsync(Value);
        }
    }
}
