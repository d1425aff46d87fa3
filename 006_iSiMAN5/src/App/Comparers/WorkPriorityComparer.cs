/*
 * Sorts work rows by the code of their priority, which is looked up in the project's priority
 * table. Codes are compared in natural order under the current culture, so digit runs count as
 * numbers. A row with no priority, or whose priority the project cannot resolve, sorts first.
 */
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using System;
using System.Collections;
using System.Collections.Generic;

namespace iSiMAN5.App.Comparers
{
    internal class WorkPriorityComparer : IComparer<WorkTableDto>
    {
        private readonly ProjectDto _project;

        /// <summary>
        /// Naturally order numbers
        /// </summary>
        private static readonly IComparer<string> _comparer = NaturalSort.Extension.NaturalSortExtension.WithNaturalSort(StringComparer.CurrentCulture);


        public WorkPriorityComparer(ProjectDto project)
        {
            _project = project;
        }

        /// <summary>
        /// A missing priority id and an unresolved id are treated alike. Either one sorts before
        /// any resolved priority, and two such rows tie.
        /// </summary>
        public int Compare(WorkTableDto w1, WorkTableDto w2)
        {
            if (w1.PriorityGuid is null && w2.PriorityGuid is null)
                return 0;
            if (w1.PriorityGuid is null)
                return -1;
            if (w2.PriorityGuid is null)
                return 1;

            var priority1 = _project.GetLookuptableValue<Model.Dto.Lookuptables.PriorityDto>(w1.PriorityGuid);
            var priority2 = _project.GetLookuptableValue<Model.Dto.Lookuptables.PriorityDto>(w2.PriorityGuid);

            if (priority1 == null && priority2 == null) return 0;
            if (priority1 == null) return -1;
            if (priority2 == null) return 1;

            // With natural ordering, code "2" sorts before code "10", where plain
            // character-by-character order would put "10" first.
            return _comparer.Compare(priority1.Code, priority2.Code);
        }
    }
}
