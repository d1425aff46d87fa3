/*
 * Exercises validation in dialog view models: the date range dialog when both dates are required,
 * and the order in which two overlapping asynchronous validations of one field land in
 * ValidationBase.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using iSiMAN5.App.Model.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using Xunit;

namespace iSiMAN5.Tests
{
    public class DialogTests
    {
        // As the level list's inspection filter opens it: both dates required.
        [Fact]
        public void Date_range_with_both_required_refuses_a_single_date()
        {
            var vm = new DateRangeDialogViewModel { RequireBoth = true, StartDate = new DateTime(2020, 1, 1) };
            vm.Validate();
            Assert.False(vm.CanOk);
            vm.EndDate = new DateTime(2020, 2, 1);
            vm.Validate();
            Assert.True(vm.CanOk);
        }

        // Refuses "bad", holding its check until Gate opens.
        class SlowCheckAttribute : ValidationAttribute
        {
            /// <summary>
            /// Sets Entered once it is running on a bad value and then blocks on Gate, so the test
            /// can hold the first validation in the middle of its check.
            /// </summary>
            protected override ValidationResult IsValid(object value, ValidationContext context)
            {
                if ((string)value != "bad")
                    return ValidationResult.Success;
                var model = (Edited)context.ObjectInstance;
                model.Entered.Set();
                model.Gate.Wait();
                return new ValidationResult("bad", new[] { context.MemberName });
            }
        }

        class Edited : ValidationBase
        {
            public readonly ManualResetEventSlim Entered = new ManualResetEventSlim(), Gate = new ManualResetEventSlim();
            [SlowCheck] public string Name { get; set; }
        }

        // A field edited twice in quick succession, so that two background validations overlap.
        [Fact]
        public async Task Later_validation_of_an_edited_field_is_not_overwritten_by_an_earlier_one()
        {
            var model = new Edited { Name = "bad" };
            var first = model.ValidateAsync(nameof(Edited.Name));
            // Waits until the first validation is inside the blocked check before changing the
            // value.
            model.Entered.Wait();
            model.Name = "good";
            var second = model.ValidateAsync(nameof(Edited.Name));
            // Gives the second validation up to 500 ms while the first is still blocked; it is not
            // required to finish in that time.
            await Task.WhenAny(second, Task.Delay(500));
            // Releasing the gate lets the first validation return its stale bad result last, and
            // the model must still end valid with no errors.
            model.Gate.Set();
            await Task.WhenAll(first, second);

            Assert.True(model.IsValid);
            Assert.Equal("", model.Errors);
        }
    }
}
