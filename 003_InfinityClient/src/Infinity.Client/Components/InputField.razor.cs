/*
 * Blazor input component that keeps its own copy of the bound text, validates it and reports the
 * result to its parent. It registers with a cascading InputGroup on initialization, then validates
 * once before the first render. It validates again when the parent supplies a different Value and
 * on every change event from the input element. Validation runs in order: regex rules, then the
 * synchronous check, then the asynchronous check, stopping at the first failure. The result goes
 * out through IsValidatedChanged for binding and through ValidationChanged for the group.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Infinity.Client.Components
{
    public partial class InputField : ComponentBase
    {
        [Parameter]
        public string Label { get; set; }

        [Parameter]
        public string Value { get; set; }

        [Parameter]
        public string InputType { get; set; } = "text";

        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }
        /// <summary>
        /// Each entry pairs a regex pattern the value must match with the message to show; they are
        /// checked in list order and the first failing rule's message wins.
        /// </summary>
        [Parameter]
        public List<(string rule, string message)> ValidationRules { get; set; }
        [Parameter]
        public string Watermark { get; set; }
        [Parameter]
        public EventCallback<bool> IsValidatedChanged { get; set; }

        [Parameter]
        public bool IsValidated { get; set; } = true;

        [Parameter]
        public bool AutoFocus { get; set; } = false;

        [CascadingParameter]
        private InputGroup Parent { get; set; }

        /// <summary>
        /// Runs only when every regex rule passed, and receives an empty string rather than null.
        /// </summary>
        [Parameter]
        public Func<string?, (bool isValid, string validationMessage)> ExtraValidation { get; set; }

        [Parameter]
        public Func<string?, Task<(bool isValid, string validationMessage)>> ExtraValidationAsync { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalAttributes { get; set; }

        [Parameter]
        public string Id { get; set; }

        /// <summary>
        /// True while ValidateAsync is running, including while an awaited ExtraValidationAsync is
        /// pending.
        /// </summary>
        public bool IsChanging { get; set; }

        private string internalValue;
        /// <summary>
        /// Last Value received from the parent, so OnParametersSetAsync re-validates only when that
        /// value actually differs, not on every parent render.
        /// </summary>
        private string previousValue;

        public string ValidationMessage { get; set; }

        private ElementReference InputElement;
        public event Action<InputField, bool> ValidationChanged;

        protected override async Task OnInitializedAsync()
        {
            // Registering first lets the group record the starting IsValidated before
            // ValidateAsync raises ValidationChanged with the real result.
            Parent?.AddInput(this);

            internalValue = Value;
            previousValue = Value;
            await ValidateAsync();
            await base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            if (this.Value != this.previousValue)
            {
                previousValue = this.Value;

                internalValue = Value;
                await ValidateAsync();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && AutoFocus)
            {
                // The element reference is only bound after the first render, so focusing cannot
                // happen earlier.
                await InputElement.FocusAsync();
            }
        }

        private async Task OnInputChanged(ChangeEventArgs e)
        {
            internalValue = e.Value?.ToString();
            await ValueChanged.InvokeAsync(internalValue);
            await ValidateAsync();
        }

        private async Task ValidateAsync()
        {
            IsChanging = true;
            StateHasChanged();

            // A null value is checked as "", so a rule such as ^.+$ fails for it.
            var valueToBeValidated = internalValue ?? string.Empty;
            var isValid = true;
            string? message = null;

            if (ValidationRules != null && ValidationRules.Count > 0)
            {
                foreach (var (rule, validationMessage) in ValidationRules)
                {
                    if (!Regex.IsMatch(valueToBeValidated, rule))
                    {
                        isValid = false;
                        message = validationMessage;
                        break;
                    }
                }
            }

            if (isValid && ExtraValidation != null)
            {
                var (extraIsValid, extraMessage) = ExtraValidation(valueToBeValidated);
                if (!extraIsValid)
                {
                    isValid = false;
                    message = extraMessage;
                }
            }

            if (isValid && ExtraValidationAsync != null)
            {
                // Because this is awaited, the render triggered at the start still shows
                // IsChanging as true until the check completes.
                var (extraIsValid, extraMessage) = await ExtraValidationAsync(valueToBeValidated);
                if (!extraIsValid)
                {
                    isValid = false;
                    message = extraMessage;
                }
            }

            // The parameter is overwritten locally; the callback below lets a parent using two-way
            // binding receive the new value.
            IsValidated = isValid;
            ValidationMessage = message;
            await IsValidatedChanged.InvokeAsync(IsValidated);
            // InputGroup subscribes here to recompute the combined validity.
            ValidationChanged?.Invoke(this, IsValidated);

            IsChanging = false;
            StateHasChanged();
        }
    }
}
