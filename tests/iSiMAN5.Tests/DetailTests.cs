/*
 * Builds the detail view's internal field view models by reflection, types into a field, and
 * checks what the field holds after loading another item or after writing back. Each field is
 * created through non-public constructors and loaded with a TreeDto wrapping a new Tree, which
 * starts with no value and no custom-field entry.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Models;
using Xunit;

namespace iSiMAN5.Tests
{
    // The detail view's field models are internal to the program, so they are reached by name.
    public class DetailTests
    {
        /// <summary>
        /// Instance members of any visibility, used to reach the internal constructors.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void Integer_field_shows_the_next_items_empty_value_instead_of_typed_text()
        {
            var program = typeof(LocalizationHelper).Assembly;
            var dtoType = program.GetType("iSiMAN5.App.Model.Dto.InventoryItemDto");
            var fieldType = program.GetType("iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem.IntegerItemViewModel`1").MakeGenericType(dtoType);
            // The field reads an empty stored value, as for a tree whose count was never entered.
            var item = Expression.Parameter(dtoType);
            // Compiles a Func<InventoryItemDto, int?> that always returns null, giving the field
            // an empty stored count.
            var getter = Expression.Lambda(typeof(Func<,>).MakeGenericType(dtoType, typeof(int?)), Expression.Constant(null, typeof(int?)), item).Compile();
            var field = Activator.CreateInstance(fieldType, Any, null, new object[] { null, "Count", getter, null }, null);
            var valueString = fieldType.GetProperty("ValueString");

            // Text that does not parse as an integer is typed before the next item loads.
            valueString.SetValue(field, "1x");
            var tree = Activator.CreateInstance(program.GetType("iSiMAN5.App.Model.Dto.TreeDto"), Any, null, new object[] { new Tree() }, null);
            fieldType.GetMethod("Load").Invoke(field, new[] { tree });

            // After Load the field shows the new item's null value, not the leftover text.
            Assert.Null(valueString.GetValue(field));
        }

        [Fact]
        public void Custom_field_value_typed_for_an_item_without_its_entry_is_kept()
        {
            var program = typeof(LocalizationHelper).Assembly;
            var treeType = program.GetType("iSiMAN5.App.Model.Dto.TreeDto");
            var fieldType = program.GetType("iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem.UdfItemViewModel`1").MakeGenericType(program.GetType("iSiMAN5.App.Model.Dto.InventoryItemDto"));
            // This mode allows a value outside the option list to be typed.
            var settings = new ProjectUdfSettings { Mode = UdfSettings.UdfSettingsModes.OptionOrEnterCustom };
            var settingsDto = Activator.CreateInstance(program.GetType("iSiMAN5.App.Model.Dto.ProjectUdfSettingsDto"), Any, null, new object[] { settings }, null);
            var field = Activator.CreateInstance(fieldType, Any, null, new object[] { null, settingsDto }, null);
            // A tree loaded with no entry for this field.
            var tree = Activator.CreateInstance(treeType, Any, null, new object[] { new Tree() }, null);
            fieldType.GetMethod("Load").Invoke(field, new[] { tree });

            fieldType.GetProperty("Text").SetValue(field, "Oak");
            // Update writes the typed text back to the loaded tree, which must add an entry
            // because none existed.
            fieldType.GetMethod("Update").Invoke(field, null);

            var entries = (System.Collections.IEnumerable)treeType.GetProperty("UdfDataDtos").GetValue(tree);
            // Exactly one entry is created, and it carries the typed text.
            var entry = Assert.Single(entries);
            Assert.Equal("Oak", entry.GetType().GetProperty("Value").GetValue(entry));
        }
    }
}
