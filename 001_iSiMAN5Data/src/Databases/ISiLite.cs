/*
 * Creates a DAL at the given path with CreateMSSQLCeDB, then runs the embedded isilite script on
 * it batch by batch, splitting at GO lines.
 */
using System;

namespace iSiMAN5.Data.Databases
{
  /// <summary>
  /// Třída pro práci se SQL Lite
  /// </summary>
  public static class ISiLite
  {
    public static CalroNia.Wpf.Data.DAL Create(string path)
    {
      var dal = CalroNia.Wpf.Data.DAL.CreateMSSQLCeDB(path);

      string[] commands = Properties.Resources.isilite.Split(new[] { "GO\r\n", "GO\r", "GO\n" }, StringSplitOptions.RemoveEmptyEntries);
      foreach (var item in commands)
      {
        dal.QueryNoResult(item);
      }

      return dal;
    }
  }
}
