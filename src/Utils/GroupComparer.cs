/*
 * Orders ListView groups by header text with an ordinal, case-sensitive comparison; arguments that
 * are not ListViewGroup throw on the cast.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Veltebex.AddIn.Utils
{
    internal class GroupComparer : IComparer
    {
        public int Compare(object objA, object objB)
        {
            return string.Compare(
              ((ListViewGroup)objA).Header,
              ((ListViewGroup)objB).Header,
              StringComparison.Ordinal);
        }
    }
}
