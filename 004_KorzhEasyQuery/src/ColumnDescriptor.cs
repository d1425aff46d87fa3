/*
 * Describes one result column, either by an attribute id with an optional aggregate function id
 * and sort order, or by an expression whose text becomes the caption.
 */
using System;
using EasyData;

namespace Korzh.EasyQuery
{
    public struct ColumnDescriptor : IColumnDescriptor
    {

        public ColumnDescriptor(EqExpression expr)
        {
            if (expr == null) throw new ArgumentNullException(nameof(expr));

            Expr = expr;
            AttrId  = null;
            // The caption is taken from the expression text once, at construction time.
            Caption = expr.Text;
            FuncId  = null;
            Sorting = SortDirection.None;
        }

        public ColumnDescriptor(string attrId, string funcId = null, SortDirection sorting = SortDirection.None)
        {
            AttrId  = attrId;
            FuncId  = funcId;
            Caption = null;
            Expr    = null;
            Sorting = sorting;
        }

        public string AttrId { get; set; }

        public string Caption { get; set; }

        public string FuncId { get; set; }

        public EqExpression Expr { get; set; }

        public SortDirection Sorting { get; set; }

        /// <summary>
        /// A default-constructed value with every reference property null and Sorting holding the
        /// enum's zero value.
        /// </summary>
        public static ColumnDescriptor Empty { get; } = new ColumnDescriptor();

    }
}
