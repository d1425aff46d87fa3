using System;

namespace iSiMAN5.App.Model.Aspects
{
  /// <summary>
  /// A note for developers about an open question on a member.
  /// </summary>
  [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
  public class DevelopmentIssueAttribute : Attribute
  {
    public DevelopmentIssueAttribute(params string[] notes) => Notes = notes;

    public string[] Notes { get; }
  }
}
