using System;

namespace iSiMAN5.App.Model.Aspects
{
  /// <summary>
  /// Marks a table-view property as a column: Position orders it, Join names the joined table and column it comes from.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class ColumnAttribute : Attribute
  {
    public int Position { get; set; }
    public string Join { get; set; }
  }
}
