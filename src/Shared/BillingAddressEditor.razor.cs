/*
 * Edits a BillingAddress with seven text inputs and tells the parent whether every field passes
 * validation. Each field has a Validate method that writes the value back into the shared
 * BillingAddress object, asks BillingAddressValidator for a result, and stores that field's flag
 * and message. OnParametersSet runs all seven validators when parameters arrive, and each input's
 * OnInput runs its own validator. Both paths end in SetAllValid, which combines the flags and
 * raises ValidChanged only when the overall result flips. BuildRenderTree then shows the stored
 * messages beside each input.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Website.Client.Validation;
using Website.Shared;


namespace Website.Client.Shared
{
    public class BillingAddressEditor : ComponentBase
    {
        /// <summary>
        /// Edited in place: the Validate methods assign straight to its properties, so the parent
        /// sees typed values without a separate change callback.
        /// </summary>
        [Parameter]
        public BillingAddress BillingAddress { get; set; } = null!;

        [Parameter]
        public EventCallback<bool> ValidChanged { get; set; }

        [Parameter]
        public bool Valid { get; set; }

        BillingAddressValidator validator = new();

        /// <summary>
        /// Per-field results of the last validation; false until OnParametersSet first runs the
        /// validators.
        /// </summary>
        bool validName;
        bool validCompany;
        bool validAddr1;
        bool validAddr2;
        bool validAddr3;
        bool validCity;
        bool validPostCode;


        /// <summary>
        /// Message from the last validation of each field, passed to the matching Input as its
        /// Error.
        /// </summary>
        string errorName = "";
        string errorCompany = "";
        string errorAddr1 = "";
        string errorAddr2 = "";
        string errorAddr3 = "";
        string errorCity = "";
        string errorPostCode = "";

        const string ScopeId = "b-1chxbbdsb8";


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, ScopeId);

            // Each AddInput call uses six sequence numbers starting at seq, and the separator
            // markup takes the next one. Name uses 3 to 8 and markup 9, Company starts at 10, and
            // Postcode ends at 50. The numbers must stay fixed and distinct for Blazor's diffing.
            AddInput(builder, 3, "Name", errorName, BillingAddress.Name, ValidateName);
            builder.AddMarkupContent(9, "\r\n    ");
            AddInput(builder, 10, "Company", errorCompany, BillingAddress.Company, ValidateCompany);
            builder.AddMarkupContent(16, "\r\n    ");
            AddInput(builder, 17, "Address 1", errorAddr1, BillingAddress.Addr1, ValidateAddr1);
            builder.AddMarkupContent(23, "\r\n    ");
            AddInput(builder, 24, "Address 2", errorAddr2, BillingAddress.Addr2, ValidateAddr2);
            builder.AddMarkupContent(30, "\r\n    ");
            AddInput(builder, 31, "Address 3", errorAddr3, BillingAddress.Addr3, ValidateAddr3);
            builder.AddMarkupContent(37, "\r\n    ");
            AddInput(builder, 38, "City", errorCity, BillingAddress.City, ValidateCity);
            builder.AddMarkupContent(44, "\r\n    ");
            AddInput(builder, 45, "Postcode", errorPostCode, BillingAddress.PostCode, ValidatePostCode);

            builder.CloseElement();
        }


        /// <summary>
        /// Its OnInput callback validates the new text and then recomputes overall validity.
        /// Creating the callback with this as receiver re-renders the editor after the event, so
        /// the new error message reaches the Input.
        /// </summary>
        void AddInput(RenderTreeBuilder builder, int seq, string name, string error, string value, Action<string> validate)
        {
            builder.OpenComponent<Input>(seq);
            builder.AddAttribute(seq + 1, "Name", name);
            builder.AddAttribute(seq + 2, "Type", "text");
            builder.AddAttribute(seq + 3, "Error", error);
            builder.AddAttribute(seq + 4, "Value", value);
            builder.AddAttribute(seq + 5, "OnInput",
                EventCallback.Factory.Create<string>(this, (string e) =>
                {
                    validate(e);
                    SetAllValid();
                }));
            builder.CloseComponent();
        }


        /// <summary>
        /// Validates the incoming address up front, so the flags, messages and Valid reflect
        /// existing data before the first render and not only after the user types.
        /// </summary>
        protected override void OnParametersSet()
        {
            ValidateName(BillingAddress.Name);
            ValidateCompany(BillingAddress.Company);
            ValidateAddr1(BillingAddress.Addr1);
            ValidateAddr2(BillingAddress.Addr2);
            ValidateAddr3(BillingAddress.Addr3);
            ValidateCity(BillingAddress.City);
            ValidatePostCode(BillingAddress.PostCode);

            SetAllValid();
        }


        /// <summary>
        /// ANDs the seven flags. Comparing with Valid first means a keystroke that leaves validity
        /// unchanged raises no event, for example typing another character into an already valid
        /// name.
        /// </summary>
        void SetAllValid()
        {
            bool isValid
                = validName
                && validCompany
                && validAddr1
                && validAddr2
                && validAddr3
                && validCity
                && validPostCode;

            if (isValid != Valid)
            {
                Valid = isValid;
                ValidChanged.InvokeAsync(Valid);
            }
        }


        /// <summary>
        /// Stores the value, validates it under the property's name, and keeps IsValid and Message
        /// for the field. Company through PostCode repeat the same three steps.
        /// </summary>
        void ValidateName(string value)
        {
            BillingAddress.Name = value;

            var result = validator.Validate(nameof(BillingAddress.Name), value);

            validName = result.IsValid;
            errorName = result.Message;
        }


        void ValidateCompany(string value)
        {
            BillingAddress.Company = value;

            var result = validator.Validate(nameof(BillingAddress.Company), value);

            validCompany = result.IsValid;
            errorCompany = result.Message;
        }


        void ValidateAddr1(string value)
        {
            BillingAddress.Addr1 = value;

            var result = validator.Validate(nameof(BillingAddress.Addr1), value);

            validAddr1 = result.IsValid;
            errorAddr1 = result.Message;

        }


        void ValidateAddr2(string value)
        {
            BillingAddress.Addr2 = value;

            var result = validator.Validate(nameof(BillingAddress.Addr2), value);

            validAddr2 = result.IsValid;
            errorAddr2 = result.Message;
        }


        void ValidateAddr3(string value)
        {
            BillingAddress.Addr3 = value;

            var result = validator.Validate(nameof(BillingAddress.Addr3), value);

            validAddr3 = result.IsValid;
            errorAddr3 = result.Message;
        }


        void ValidateCity(string value)
        {
            BillingAddress.City = value;

            var result = validator.Validate(nameof(BillingAddress.City), value);

            validCity = result.IsValid;
            errorCity = result.Message;
        }


        void ValidatePostCode(string value)
        {
            BillingAddress.PostCode = value;

            var result = validator.Validate(nameof(BillingAddress.PostCode), value);

            validPostCode = result.IsValid;
            errorPostCode = result.Message;
        }
    }
}
