/*
 * Builds a WPF row for one query condition by walking the operator's display format and turning
 * each token into an element: a numbered condition button, an operator list, the base attribute
 * list, value editors for the other operands, and plain text pieces. Edits from any element bubble
 * up as ValueChanged and are written back into the Condition, with the panel's EditMode deciding
 * which parts may change. A right-click on a non-subquery operand offers to replace its expression
 * with a constant, an attribute or a parent-query attribute. Element positions map back to
 * Condition.Expressions by skipping the non-operand elements before them, so Elements must keep
 * the order the constructor built.
 */
using EasyData;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace Korzh.EasyQuery.Wpf
{
    /// <summary>
    /// Handler signature for the bubbling ValueRequest event, which is raised when a custom value
    /// editor is clicked.
    /// </summary>
    public delegate void ValueRequestEventHandler(object sender, ValueRequestEventArgs e);


    public class SimpleConditionRow: XRow
    {
        private QueryPanel _queryPanel;


        /// <summary>
        /// Set only when the display format contains an operator token; otherwise it stays null and
        /// no element matches it in the change handler.
        /// </summary>
        private ListXElement _operatorElement;

        /// <summary>
        /// Element for Condition.BaseExpr; a change to it rewrites the base expression's value and
        /// text instead of an operand's.
        /// </summary>
        private ListXElement _baseExprElement;


        /// <summary>
        /// Bubbling event that lets a host supply the value and text to store in an operand that
        /// uses a custom editor.
        /// </summary>
        public static readonly RoutedEvent ValueRequestEvent;

        public event ValueRequestEventHandler ValueRequest
        {
            add { AddHandler(ValueRequestEvent, value); }
            remove { RemoveHandler(ValueRequestEvent, value); }
        }

        public static readonly DependencyProperty ConditionProperty;

        public static readonly DependencyProperty ConditionBackgroundProperty;


        static SimpleConditionRow()
        {
            // Lets the theme supply a style keyed by this type rather than the base row's style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleConditionRow), new FrameworkPropertyMetadata(typeof(SimpleConditionRow)));

            ConditionProperty = DependencyProperty.Register("Condition", typeof(Condition), typeof(SimpleConditionRow));
            ConditionBackgroundProperty = DependencyProperty.Register("ConditionBackground", typeof(System.Windows.Media.Brush), typeof(SimpleConditionRow));
            ValueRequestEvent = EventManager.RegisterRoutedEvent("ValueRequest", RoutingStrategy.Bubble, typeof(ValueRequestEventHandler), typeof(SimpleConditionRow));
        }

        /// <summary>
        /// Read from the panel on every call, so a change of the panel's mode applies to existing
        /// rows too.
        /// </summary>
        public EditModeKind EditMode
        {
            get { return _queryPanel.EditMode; }
        }

        /// <summary>
        /// Builds Elements in display order; each level adds 12 units of left margin, so level 2
        /// adds 24.
        /// </summary>
        public SimpleConditionRow(int level, Condition condition, QueryPanel panel) : base(panel, level)
        {
            _queryPanel = panel;
            this.Condition = condition;
            this.Margin = new Thickness(this.Margin.Left + Level * XPanel.VisualOffsetPerLevel, this.Margin.Top, this.Margin.Right, this.Margin.Bottom);

            var conditionButton = new ConditionButton(panel, condition);
            conditionButton.Text = condition.FullNum;
            conditionButton.Value = condition.FullNum;
            conditionButton.Margin = new Thickness(7,0, 0, 0);
            conditionButton.Background = System.Windows.Media.Brushes.Lime;
            Elements.Add(conditionButton);

            // The operator's display format is split into operator, operand and text tokens;
            // operand tokens carry a 1-based ExprNum into Condition.Expressions.
            var df = new DisplayFormatParser();
            df.Start(Condition.Operator.DisplayFormat);
            int exprNum = 0;
            while (df.Next())
            {
                if (df.Token == DisplayFormatParser.TokenType.Operator)
                {
                    _operatorElement = new ListXElement();
                    _operatorElement.Value = Condition.Operator.Id;
                    _operatorElement.Text = Condition.Operator.MainText;
                    foreach (Operator op in Condition.BaseAttr.Operations)
                    {
                        var item = new ValueItem(op.Id, op.Caption);
                        _operatorElement.Items.Add(item);
                    }
                    Elements.Add(_operatorElement);

                }
                else if(df.Token == DisplayFormatParser.TokenType.Operand && Condition.Expressions.Count >= df.ExprNum)
                {
                    // ExprNum is 1-based; the Count check skips operands the condition has no
                    // expression for, e.g. ExprNum 3 when there are two expressions.
                    var expr = Condition.Expressions[df.ExprNum - 1];

                    // The base expression gets the full entity tree so the user can pick another
                    // attribute.
                    if (expr == Condition.BaseExpr)
                    {
                        _baseExprElement = new ListXElement();
                        _baseExprElement.Value = Condition.BaseExpr.Value;
                        _baseExprElement.Text = SharedUtils.GetFormattedAttributeCaption(Condition.BaseAttr, _queryPanel.AttributeElementFormat);
                        FillElementWithEntityTree(_baseExprElement);
                        Elements.Add(_baseExprElement);
                    }
                    else
                    {
                        XElement element;
                        // An attribute-valued operand is shown as a list; if it refers to the
                        // parent query and a parent root exists, only the parent's entities are
                        // offered.
                        if (expr is EntityAttrExpr)
                        {
                            element = new ListXElement()
                            {
                                Condition = condition,
                                Text = GetAttributeCaption(((EntityAttrExpr)expr).Attribute),
                                Value = expr.Value
                            };

                            if (((EntityAttrExpr) expr).IsParentExpr && !condition.Query.GetParentQueryRootEntity().IsEmpty)
                            {
                                FillParentElementWithEntityTree((ListXElement) element);
                            }
                            else
                            {
                                FillElementWithEntityTree((ListXElement)element);
                            }
                        }
                        else
                        {
                            // exprNum counts operand tokens seen so far, starting at 0, and is
                            // passed to the value-editor lookup as the operand index.
                            element = CreateXElement(exprNum);
                            if (element is SubQueryXElement)
                            {
                                ((SubQueryXElement)element).ParentQueryPanel = _queryPanel;
                                ((SubQueryXElement) element).ExprType = condition.BaseExpr.DataType;
                            }
                            else if (element is ListXElement)
                                ((ListXElement) element).Condition = condition;

                            // Empty or whitespace text shows the click-here prompt instead.
                            element.Text =  string.IsNullOrWhiteSpace(expr.Text)
                                ? QueryPanel.Texts.Get("StrClickHere")
                                : expr.Text;
                            element.Value = expr.Value;
                        }

                        // Subquery operands get no right-click menu for switching the operand
                        // type.
                        if (!(element is SubQueryXElement))
                        {
                            element.ToolTip = QueryPanel.Texts.Get("CmdSwitchConditionType");
                            element.PreviewMouseRightButtonDown += XElementClickedHoldingCtrl;
                        }

                        Elements.Add(element);
                        
                    }

                    // Incremented for the base operand too, so it tracks the position among all
                    // operands.
                    exprNum++;
                }
                else if (df.Token == DisplayFormatParser.TokenType.Text)
                {
                    var staticElement = new XElement();
                    staticElement.Text = df.TokenText;
                    staticElement.Value = df.TokenText;
                    Elements.Add(staticElement);
                }
            }

            // Conditions inside a join get the system info background.
            if (condition.IsInJoin)
            {
                this.ConditionBackground = System.Windows.SystemColors.InfoBrush;
            }
            else
            {
                this.ConditionBackground = System.Windows.Media.Brushes.Transparent;
            }
            // One row-level handler catches ValueChanged bubbling from every element.
            this.AddHandler(XElement.ValueChangedEvent, new RoutedEventHandler(OnXElementValueChanged));
        }



        protected string GetAttributeCaption(EntityAttr attr)
        {
            return attr.Caption;
        }



        /// <summary>
        /// Builds a fresh context menu on each right press; each item's Tag holds the pressed
        /// element. Nothing opens in EditModeKind.None.
        /// </summary>
        private void XElementClickedHoldingCtrl(object sender, MouseButtonEventArgs args)
        {
            if (EditMode == EditModeKind.None)
                return;
            var contextMenu = new ContextMenu();

            var constantMenuItem = new MenuItem() { Header = QueryPanel.Texts.Get("ConditionTypeConstant"), Tag = sender };
            var attributeMenuItem = new MenuItem() { Header = QueryPanel.Texts.Get("ConditionTypeAttribute"), Tag = sender };

            attributeMenuItem.Click += (o, e) =>
            {
                var xElement = (XElement)attributeMenuItem.Tag;
                // Replaces the whole expression at the element's operand index with a new
                // attribute expression on the base attribute; an element no longer in the row is
                // ignored.
                if (this.Elements.IndexOf(xElement) != -1 && !(xElement is SubQueryXElement))
                {
                    var expressionIndex = GetExpressionIndex(xElement);
                    Condition.Expressions[expressionIndex] = Condition.Query.CreateEntityAttrExpr(Condition.BaseAttr);
                }
            };

            constantMenuItem.Click += (o, e) =>
            {
                var xElement = (XElement)attributeMenuItem.Tag;
                if (this.Elements.IndexOf(xElement) != -1 && !(xElement is SubQueryXElement))
                {
                    var expressionIndex = GetExpressionIndex(xElement);
                    // A new constant typed like the base expression.
                    Condition.Expressions[expressionIndex] = new ConstExpr(Condition.Model, Condition.BaseExpr.DataType);
                }
            };

            contextMenu.Items.Add(constantMenuItem);
            contextMenu.Items.Add(attributeMenuItem);

            // The parent-attribute choice appears only when the query has a non-empty parent root;
            // it starts with that root's first leaf attribute.
            if (!Condition.Query.GetParentQueryRootEntity().IsEmpty)
            {
                var parentAttributeMenuItem = new MenuItem() { Header = QueryPanel.Texts.Get("ConditionTypeParentAttribute"), Tag = sender };
                parentAttributeMenuItem.Click += (o, e) =>
                {
                    var xElement = (XElement)attributeMenuItem.Tag;
                    if (this.Elements.IndexOf(xElement) != -1 && !(xElement is SubQueryXElement))
                    {
                        var expressionIndex = GetExpressionIndex(xElement);
                        Condition.Expressions[expressionIndex] = Condition.Query.CreateParentEntityAttrExpr(GetFirstParentAttr());
                    }
                };
                contextMenu.Items.Add(parentAttributeMenuItem);
            }

            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Maps a position in Elements to an index in Condition.Expressions by subtracting every
        /// earlier element that is the operator list, a plain text XElement (exact type) or the
        /// condition button. Example: Elements [button, base, operator, value] gives the value
        /// position 3 minus 2, so expression index 1. An element not in the row returns -1.
        /// </summary>
        private int GetExpressionIndex(XElement xElement)
        {
            int index = this.Elements.IndexOf(xElement);
            for (int j = index, i = 0; i < j; i++)
            {
                var element = this.Elements[i];
                if (element == _operatorElement || element.GetType() == typeof(XElement) || element is ConditionButton)
                {
                    index--;
                }
            }
            return index;
        }

        private EntityAttr GetFirstParentAttr()
        {
            return this.Condition.Query.GetParentQueryRootEntity().GetFirstLeaf();
        }


        /// <summary>
        /// Clears first so refilling does not duplicate items.
        /// </summary>
        private void FillElementWithEntityTree(ListXElement element)
        {
            element.Items.Clear();
            _queryPanel.FillEntityTree(Condition.Model.EntityRoot, element.Items);
        }

        /// <summary>
        /// Does not clear existing items; returns without change when there is no parent root.
        /// </summary>
        private void FillParentElementWithEntityTree(ListXElement element)
        {
            var parentEntityRoot = this.Condition.Query.GetParentQueryRootEntity();
            if (parentEntityRoot.IsEmpty)
                return;
            _queryPanel.FillEntityTree(parentEntityRoot, element.Items);
        }

        /// <summary>
        /// Writes an element's new value back into the condition. When the edit mode forbids the
        /// change, the model is left as is and a TestToggled change is signalled instead: operator
        /// changes are blocked in ValuesOnly, base attribute changes in FixedExpressions and
        /// ValuesOnly, and operand values are accepted in every mode but None.
        /// </summary>
        private void OnXElementValueChanged(object sender, RoutedEventArgs e)
        {
            if (EditMode == EditModeKind.None)
            {
                Condition.Changed(null, ChangeType.TestToggled);
                return;
            }
            
            if (e.OriginalSource == _operatorElement)
            {
                if (EditMode == EditModeKind.ValuesOnly)
                {
                    Condition.Changed(null, ChangeType.TestToggled);
                    return;
                }
                // The operator is looked up by the id the list now holds, and its main text
                // replaces the shown text.
                Condition.Operator = Condition.Model.Operators.FindById(_operatorElement.Value);
                _operatorElement.Text = Condition.Operator.MainText;
            }
            else if (e.OriginalSource == _baseExprElement)
            {
                if (EditMode == EditModeKind.FixedExpressions || EditMode == EditModeKind.ValuesOnly) 
                {
                    Condition.Changed(null, ChangeType.TestToggled);
                    return;
                }

                Condition.BaseExpr.Value = _baseExprElement.Value;
                Condition.BaseExpr.Text = _baseExprElement.Text; 
            }
            else
            {
                // Any other source is treated as an operand; sources not directly in Elements are
                // ignored.
                var element = (XElement) e.OriginalSource;
                if (this.Elements.IndexOf(element) == -1)
                    return;
                int index = GetExpressionIndex(element);
                
                Condition.Expressions[index].Value = element.Value;
                Condition.Expressions[index].Text = element.Text;
            }
        }


        /// <summary>
        /// With an attribute base expression, the attribute's value editor for the current operator
        /// and operand index defines the element through its XML; otherwise a plain edit box is
        /// used.
        /// </summary>
        private XElement CreateXElement(int operandIndex)
        {
            if (Condition.BaseExpr is EntityAttrExpr)
            {
                var valueEditor = ((EntityAttrExpr) Condition.BaseExpr).Attribute.GetValueEditor(Condition.Operator, operandIndex);
                var element = CreateElementByXmlText(valueEditor.XmlDefinition); 
                var valueExpr = Condition.Expressions[operandIndex];
                if (valueEditor is CustomValueEditor)
                {
                    // On each mouse release, raises ValueRequest with the element's value, text
                    // and data, then stores whatever value and text the args carry after the
                    // handlers ran.
                    element.PreviewMouseUp += (o, e) =>
                    {
                        var args = new ValueRequestEventArgs(Condition, element.Value, element.Text, element.Data, ValueRequestEvent);
                        RaiseEvent(args);
                        valueExpr.SetContent(args.Value, args.Text);
                    };
                }
                return element;
            }
            else
            {
                return new EditXElement();
            }
        }

        public Condition Condition
        {
            get { return (Condition)GetValue(ConditionProperty); }
            set { SetValue(ConditionProperty, value); }
        }

        public System.Windows.Media.Brush ConditionBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(ConditionBackgroundProperty); }
            set { SetValue(ConditionBackgroundProperty, value); }
        }


        /// <summary>
        /// Parses the editor's XML definition with no resolver, so external references are not
        /// fetched; the root element goes to CreateElementByXmlNode.
        /// </summary>
        protected XElement CreateElementByXmlText(string xml)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            return CreateElementByXmlNode(doc.DocumentElement);
        }

        protected XElement CreateElementByXmlNode(XmlNode node)
        {
            // The node's local name selects the element created by XElement.Create, which then
            // reads its settings from the same node.
            XElement result = XElement.Create(node.LocalName);
            result.ParseXmlNode(node);
            return result;
        }
    }

}
