/*
 * Shows a numbered button for one query condition; clicking it opens a context menu, anchored
 * below the button, that edits the condition tree. The menu is built once, when the template is
 * applied. Which items appear therefore depends on the condition's kind (root, group or simple)
 * and on the panel's edit mode at that moment, while most handlers reread EditMode from the panel
 * when clicked. Handlers change the tree through Condition's own methods and
 * QueryPanel.AddSimpleCondition. The button's label follows this element's Text through a binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Korzh.EasyQuery.Wpf
{
    /// <summary>
    /// The template must supply a Button named PART_Button; without it no menu, click handler or
    /// label binding is attached.
    /// </summary>
    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    public class ConditionButton: XElement
    {
        private Button _button;
        
        private Condition _condition;

        private QueryPanel _queryPanel;

        static ConditionButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConditionButton), 
                new FrameworkPropertyMetadata(typeof(ConditionButton)));
        }

        public ConditionButton(QueryPanel panel, Condition condition)
        {
            _queryPanel = panel;
            _condition = condition;
        }

        /// <summary>
        /// Read from the panel on every access, so a click handler sees the mode current at click
        /// time rather than at menu build time.
        /// </summary>
        public EditModeKind EditMode
        {
            get { return _queryPanel.EditMode; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachToVisualTree();
        }

        private void AttachToVisualTree()
        {
            _button = this.GetTemplateChild("PART_Button") as Button;
            if (_button != null)
            {
                AddContextMenuItems();

                _button.Click += OnButtonClick;

                // Binds the button's Content to this element's Text, so assigning Text relabels
                // the button.
                var textBinding = new System.Windows.Data.Binding("Text") { Source = this};
                    
                _button.SetBinding(ContentControl.ContentProperty, textBinding);
            }
        }



        /// <summary>
        /// Items are added in display order, which is why addGroupInto is created first but added
        /// after addCondition and addAfter. The root gets only the add commands; every other
        /// condition also gets delete, duplicate, moves and the two toggles, and simple conditions
        /// get the level-shifting items too.
        /// </summary>
        private void AddContextMenuItems()
        {
            var query = _condition.Query;
            _button.ContextMenu = new ContextMenu();

            var addGroupInto = new MenuItem();
            addGroupInto.Header = QueryPanel.Texts.Get("CmdAddGroupInto");
            addGroupInto.Click += (o, e) =>
            {
                if (EditMode != EditModeKind.All)
                    return;

                // Adds an AndAll group to the condition's parent, or to the root when the
                // condition has no parent, then seeds the new group with one simple condition.
                var group = (_condition.Parent ?? _condition.Query.Root).AddConditionGroup(Condition.LinkType.AndAll);
                //we need to find a first attribute in the query
                EntityAttr attr = group.Query.Model.EntityRoot.FindAttribute(a => a.UseInConditions); 
                _queryPanel.AddSimpleCondition(group, attr); 
            };

            var addCondition = new MenuItem();
            addCondition.Header = QueryPanel.Texts.Get("CmdAddNewCondition");
            addCondition.Click += (o, e) =>
            {
                if (EditMode != EditModeKind.All)
                    return;

                // A group receives the new condition itself; a simple condition gets a new sibling
                // in its parent.
                var parent = _condition.IsGroup ? _condition : _condition.Parent;
                var attr = parent.Query.Model.EntityRoot.FindAttribute(a => a.UseInConditions);
                _queryPanel.AddSimpleCondition(parent, attr);
            };

            _button.ContextMenu.Items.Add(addCondition);
            // IsGroup is tested first, so Parent is only read for simple conditions. EditMode is
            // evaluated here at build time, so this item is absent whenever the menu was built
            // outside All mode.
            if (!_condition.IsGroup && !_condition.Parent.IsRoot && EditMode == EditModeKind.All)
            {
                var addAfter = new MenuItem();
                addAfter.Header = QueryPanel.Texts.Get("CmdAddConditionAfter");
                addAfter.Click += (o, e) =>
                {
                    // The new condition goes into the parent's parent, falling back to the root
                    // when that is null.
                    Condition parent = _condition.Parent.Parent ?? _condition.Query.Root;
                    EntityAttr attr = _condition.Query.Model.EntityRoot.FindAttribute(a => a.UseInConditions);
                    _queryPanel.AddSimpleCondition(parent, attr);
                };

                _button.ContextMenu.Items.Add(addAfter);
            }
            
            _button.ContextMenu.Items.Add(addGroupInto);

            if (_condition != query.Root)
            {
                _button.ContextMenu.Items.Add(new Separator());
                var deleteCondition = new MenuItem {Header = QueryPanel.Texts.Get("CmdDeleteCondition")};
                deleteCondition.Click += (o, e) =>
                {
                    // Deletion happens only in All mode; in any other mode the click is ignored.
                    if (EditMode == EditModeKind.All)
                    {
                        _condition.Parent.Conditions.Remove(_condition);
                    }
                };
                _button.ContextMenu.Items.Add(deleteCondition);

                _button.ContextMenu.Items.Add(new Separator());
                var clone = new MenuItem {Header = QueryPanel.Texts.Get("CmdDuplicate")};
                clone.Click += (o, e) =>
                {
                    // The copy is inserted at the original's current index in the same parent.
                    // This handler does not check EditMode.
                    Condition newCondition = _condition.Clone();
                    _condition.Parent.Conditions.Insert(_condition.Index, newCondition);
                };
                
                _button.ContextMenu.Items.Add(clone);

                if (!_condition.IsGroup)
                {
                    _button.ContextMenu.Items.Add(new Separator());
                    var convertToSubCondition = new MenuItem();
                    convertToSubCondition.Header = QueryPanel.Texts.Get("CmdConvertToSubCondition");
                    convertToSubCondition.Click += (o, e) =>
                    {
                        // Calls ShiftLevel(false); the item below calls ShiftLevel(true) and is
                        // offered only when the parent is not the root.
                        _condition.ShiftLevel(false);
                    };
                    _button.ContextMenu.Items.Add(convertToSubCondition);

                    if (_condition.Parent != query.Root)
                    {
                        var deconvertSubCondition = new MenuItem();
                        deconvertSubCondition.Header = QueryPanel.Texts.Get("CmdMoveToHigherLevel");
                        deconvertSubCondition.Click += (o, e) =>
                        {
                            _condition.ShiftLevel(true);
                        };
                        _button.ContextMenu.Items.Add(deconvertSubCondition);
                    }
                }

                _button.ContextMenu.Items.Add(new Separator());
                var moveUp = new MenuItem();
                moveUp.Header = QueryPanel.Texts.Get("CmdMoveUp");
                moveUp.Click += (o, e) =>
                {
                    // Moving is allowed only in All and FixedConditions modes.
                    if (EditMode == EditModeKind.All || EditMode == EditModeKind.FixedConditions)
                    {
                        _condition.MoveUp();
                    }
                };

                var moveDown = new MenuItem();
                moveDown.Header = QueryPanel.Texts.Get("CmdMoveDown");
                moveDown.Click += (o, e) =>
                {
                    if (EditMode == EditModeKind.All || EditMode == EditModeKind.FixedConditions)
                    {
                        _condition.MoveDown();
                    }
                };

                _button.ContextMenu.Items.Add(moveUp);
                _button.ContextMenu.Items.Add(moveDown);
                _button.ContextMenu.Items.Add(new Separator());
                var enableParam = new MenuItem();
                enableParam.Header = QueryPanel.Texts.Get("CmdToggleParameterization");
                enableParam.IsCheckable = true;
                // The check mark is initialised from the condition at build time; each click flips
                // IsParameterized and reports it through Changed with ConditionsChanged.
                enableParam.IsChecked = _condition.IsParameterized;
                enableParam.Click += (o, e) =>
                {
                    _condition.IsParameterized = !_condition.IsParameterized;
                    _condition.Changed(null, ChangeType.ConditionsChanged);
                };
                _button.ContextMenu.Items.Add(enableParam);


                var inJoin = new MenuItem();
                inJoin.Header = QueryPanel.Texts.Get("CmdToggleInJoin");
                inJoin.IsCheckable = true;
                inJoin.IsChecked = _condition.IsInJoin;
                inJoin.Click += (o, e) =>
                {
                    // Same pattern as the parameterization toggle, applied to IsInJoin.
                    _condition.IsInJoin = !_condition.IsInJoin;
                    _condition.Changed(null, ChangeType.ConditionsChanged);
                };
                _button.ContextMenu.Items.Add(inJoin);
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Placement is set on every click so the menu always opens directly below this button.
            _button.ContextMenu.PlacementTarget = _button;
            _button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            _button.ContextMenu.OpenWithCaution();
        }
    }
}
