/*
 * Whenever the decorated property is validated, this attribute also starts validation of the named
 * properties on the owning view model. It always reports success for its own property.
 */
using System.ComponentModel.DataAnnotations;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.App.Attributes
{
    internal class ValidateAlsoAttribute : ValidationAttribute
    {
        private string[] _properties;

        public ValidateAlsoAttribute(params string[] properties)
        {
            _properties = properties;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // An owner that is not a ViewModelBase gets no extra validation.
            if (validationContext.ObjectInstance is ViewModelBase viewModel)
            {
                foreach (var property in _properties)
                {
                    viewModel.ValidateAsync(property);
                }
            }
            return ValidationResult.Success;
        }
    }
}
