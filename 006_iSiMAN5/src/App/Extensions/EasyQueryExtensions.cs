/*
 * Replaces the shown text of value operands in a query's conditions with the captions of matching
 * constant-list items, while keeping the stored values. Root.Scan visits each condition and calls
 * the delegate once per condition. Only operands whose value editor is a ConstListValueEditor are
 * rewritten.
 */
using System;
using System.Linq;
using EasyData;
using Korzh.EasyQuery;
namespace iSiMAN5.App.Extensions
{
    internal static class EasyQueryExtensions
    {
        internal static void FixConditionText(this Query query)
        {
            // EndUpdate sits in the finally block, so the query never stays in update mode if the
            // scan throws.
            query.BeginUpdate();
            try
            {
                query.Root.Scan(delegate (Condition condition)
                {
                    // Expression 0 is skipped. Each later index is passed to GetValueEditor as the
                    // operand position for the condition's operator.
                    for (int i = 1; i < condition.Expressions.Count; i++)
                    {
                        ValueEditor valueEditor = condition.BaseAttr.GetValueEditor(condition.Operator, i);
                        string exprText = condition.Expressions[i].Text;
                        string exprValue = condition.Expressions[i].Value;
                        // An empty or null value leaves the operand's text as it was.
                        if (!string.IsNullOrEmpty(exprValue))
                        {
                            ConstListValueEditor constListValueEditor = valueEditor as ConstListValueEditor;
                            // Text is only written back inside this branch, so operands with any
                            // other editor keep their text.
                            if (constListValueEditor != null)
                            {
                                if (condition.Expressions[i].Kind == DataKind.Single)
                                {
                                    // Uses the first item whose Id exactly equals the value. If
                                    // none matches, exprText still holds the old text.
                                    ConstValueItem constValueItem = constListValueEditor.Values.FirstOrDefault((ConstValueItem item) => item.Id == exprValue);
                                    if (constValueItem != null)
                                    {
                                        exprText = constValueItem.Text;
                                    }
                                }
                                else if (condition.Expressions[i].Kind == DataKind.Array)
                                {
                                    // Rebuilds the text from the ids, trimming each one. For
                                    // example, value "1, 3" with items 1 "Red" and 3 "Blue" gives
                                    // "Red,Blue". Unmatched ids are dropped, so the text becomes
                                    // empty if none match.
                                    exprText = string.Empty;
                                    string[] source = exprValue.Split(',');
                                    foreach (string id in source)
                                    {
                                        ConstValueItem constValueItem2 = constListValueEditor.Values.FirstOrDefault((ConstValueItem item) => item.Id == id.Trim());
                                        if (constValueItem2 != null)
                                        {
                                            if (exprText.Length > 0)
                                            {
                                                exprText += ",";
                                            }
                                            exprText += constValueItem2.Text;
                                        }
                                    }
                                }
                                condition.Expressions[i].Text = exprText;
                            }
                        }
                    }
                }, true);
            }
            finally
            {
                query.EndUpdate();
            }
        }
    }
}
