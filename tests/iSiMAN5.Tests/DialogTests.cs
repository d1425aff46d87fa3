using System;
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
    }
}
