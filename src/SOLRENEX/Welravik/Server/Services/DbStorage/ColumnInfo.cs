/*
 * Holds a column's name and its type as two plain strings.
 */
using System;

namespace SOLRENEX.Welravik.Server.Services.DbStorage
{
    public class ColumnInfo
    {
        public string Name;
        public string Type;
    }
}
