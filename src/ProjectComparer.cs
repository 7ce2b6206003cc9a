/*
 * Orders projects by direct references only: -1 when x lists y in DXProjectReferences, 1 when y
 * lists x, and otherwise 0, so unrelated projects compare equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceBuilderTool
{
    public class ProjectComparer : IComparer<Project>
    {
        #region IComparer<Project> Members

        public int Compare(Project x, Project y)
        {
            if (x.DXProjectReferences.Contains(y))
                return -1;
            if (y.DXProjectReferences.Contains(x))
                return 1;
            return 0;
        }

        #endregion
    }
}
