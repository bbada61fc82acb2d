/*
 * Collects validity from child InputField components that register through AddInput and reports
 * whether all of them are valid. Each field's latest result is stored in a dictionary keyed by the
 * field. The group raises IsValidatedChanged only when the combined value flips. Dispose
 * unsubscribes from every field and clears the dictionary.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;

namespace Infinity.Client.Components
{
    public partial class InputGroup : ComponentBase, IDisposable
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public bool IsValidated { get; set; } = true;

        [Parameter]
        public EventCallback<bool> IsValidatedChanged { get; set; }

        private Dictionary<InputField, bool> fieldValidation = new();

        internal void AddInput(InputField inputField)
        {
            // Add throws if the same field registers twice.
            fieldValidation.Add(inputField, inputField.IsValidated);
            inputField.ValidationChanged += InputFieldIsValidatedChanged;
        }

        private void InputFieldIsValidatedChanged(InputField sender, bool isValid)
        {
            fieldValidation[sender] = isValid;

            // All returns true for an empty dictionary; for fields true, false, true it gives
            // false.
            var groupIsValid = fieldValidation.Values.All(value => value);

            if (this.IsValidated != groupIsValid)
            {
                this.IsValidated = groupIsValid;
                // The callback is started but not awaited.
                this.IsValidatedChanged.InvokeAsync(this.IsValidated);
            }
        }

        public void Dispose()
        {
            foreach (var (inputField, _) in fieldValidation)
            {
                inputField.ValidationChanged -= InputFieldIsValidatedChanged;
            }

            fieldValidation.Clear();
        }
    }
}
