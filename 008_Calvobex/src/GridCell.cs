/*
 * Row and column of one cell, both zero in a default instance.
 */
using System.Security;

internal struct GridCell
{
    public int Row;
    public int Column;
}
