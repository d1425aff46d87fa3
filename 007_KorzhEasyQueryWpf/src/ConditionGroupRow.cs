/*
 * Builds the header row of a condition group: the group's numbered ConditionButton, an extra title
 * part for the root, a dropdown choosing how the group's conditions are linked, and a closing
 * title part. Nested groups are indented by their level, the root is not. A ValueChanged event
 * routed up from the dropdown is handled on the row and, depending on edit mode, either reports
 * the change or writes the chosen link type back to the condition.
 */
using System.Windows;
using System.Windows.Controls;

namespace Korzh.EasyQuery.Wpf
{
    public class ConditionGroupRow: XRow
    {
        /// <summary>
        /// Dropdown whose Value holds one of all, not all, any or none; its Tag points back to the
        /// group condition.
        /// </summary>
        private ListXElement linkType;

        public static readonly DependencyProperty ConditionProperty = 
            DependencyProperty.Register("Condition", typeof(Condition), typeof(ConditionGroupRow));

        static ConditionGroupRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConditionGroupRow), 
                new FrameworkPropertyMetadata(typeof(ConditionGroupRow)));
        }

        /// <summary>
        /// Copied from the panel once in the constructor; later changes to the panel's mode do not
        /// reach this row.
        /// </summary>
        public EditModeKind EditMode { get; set; }

        public ConditionGroupRow(int level, Condition predicate, QueryPanel panel):
            base(panel, level)
        {
            EditMode = panel.EditMode;

            var checkBox = new ConditionButton(panel, predicate);
            // Nested groups are indented 12 units per level, e.g. level 2 adds 24 to the left
            // margin; the root keeps a zero left margin and gets 2 extra units at the bottom.
            if (predicate != predicate.Query.Root)
            {
                checkBox.Margin = new Thickness(7, 0, 0, 0);
                this.Margin = new Thickness(this.Margin.Left + Level*XPanel.VisualOffsetPerLevel, 
                    this.Margin.Top, this.Margin.Right, this.Margin.Bottom);
            }
            else
            {
                checkBox.Margin = new Thickness(0);
                this.Margin = new Thickness(0, 
                    this.Margin.Top, this.Margin.Right, this.Margin.Bottom + 2);
            }

            this.Condition = predicate;
            // An empty FullNum becomes a single space so the button text is never empty.
            checkBox.Text = predicate.FullNum == "" ? " " : predicate.FullNum;
            Elements.Add(checkBox);

            if (predicate == predicate.Query.Root)
            {
                Elements.Add(new XElement { Text = QueryPanel.Texts.Get("RootGroupTitlePart1") });
            }

            // The shown text is the localized name in lower case, while Value keeps the
            // condition's own LinkingStr.
            linkType = new ListXElement()
            {
                Text = GetLinkTypeText(predicate.LinkingStr).ToLower(),
                Value = predicate.LinkingStr
            };

            linkType.Items.Add(new ValueItem("all", QueryPanel.Texts.Get("LinkTypeAll")));
            linkType.Items.Add(new ValueItem("not all", QueryPanel.Texts.Get("LinkTypeNotAll")));
            linkType.Items.Add(new ValueItem("any", QueryPanel.Texts.Get("LinkTypeAny")));
            linkType.Items.Add(new ValueItem("none", QueryPanel.Texts.Get("LinkTypeNone")));

            linkType.Tag = predicate;
            Elements.Add(linkType);

            var title2 = new XElement { Text = QueryPanel.Texts.Get("GroupTitlePart2") };
            Elements.Add(title2);

            this.AddHandler(XElement.ValueChangedEvent, new RoutedEventHandler(OnValueChanged));
        }

        private string GetLinkTypeText(string value)
        {
            // Matching ignores case and accepts both not all and notall; any other value yields a
            // fixed placeholder text instead of throwing.
            switch (value.ToLower())
            {
                case "all":
                    return QueryPanel.Texts.Get("LinkTypeAll");
                case "not all":
                case "notall":
                    return QueryPanel.Texts.Get("LinkTypeNotAll");
                case "any":
                    return QueryPanel.Texts.Get("LinkTypeAny");
                case "none":
                    return QueryPanel.Texts.Get("LinkTypeNone");
                default:
                    return "unrecognized link type";
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            //special case - root condition doesn't need the enabled checkbox
            if (this.Condition == this.Condition.Query.Root)
            {
                var checkBox = this.GetTemplateChild("cbxEnabled") as CheckBox;
                // A template without cbxEnabled leaves nothing to hide.
                if (checkBox != null)
                {
                    checkBox.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void OnValueChanged(object sender, RoutedEventArgs e)
        {
            // In None mode only a change notification is raised; otherwise the selected value is
            // converted by StrToLinkType and assigned to Linking. The cast expects the event to
            // come from an XElement such as linkType.
            if (EditMode == EditModeKind.None)
            {
                this.Condition.Changed(null, ChangeType.ConditionsChanged);
            }
            else
            {
                this.Condition.Linking = Condition.StrToLinkType((e.OriginalSource as XElement).Value);
            }
        }

        public Condition Condition
        {
            get { return (Condition)GetValue(ConditionProperty); }
            set { SetValue(ConditionProperty, value); }
        }
    }
}
