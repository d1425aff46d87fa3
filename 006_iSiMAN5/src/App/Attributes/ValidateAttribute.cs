/*
 * A validation attribute whose check always succeeds, whatever the value or context.
 */
using System.ComponentModel.DataAnnotations;

namespace iSiMAN5.App.Attributes
{
    internal class ValidateAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            return ValidationResult.Success;
        }
    }
}
