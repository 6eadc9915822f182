/*
 * Works out where a new work goes and which parents still have to be created for it. A missing
 * project is looked up by its cleaned title, which defaults to "Default project". An experiment
 * not under that project is dropped and replaced the same way. The plan carries a title only for a
 * parent that must be created. The work title is cleaned and, under an existing experiment, made
 * unique among its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brivirel.Models.HubWorks;

namespace Brivirel.ViewModels.Library
{
    /// <summary>Resolves the New work target when parents may be omitted.</summary>
    internal static class NewWorkPlanResolver
    {
        public static NewWorkPlan Resolve(
            IEnumerable<ProjectInfo> projects,
            ProjectInfo project,
            string newProjectTitle,
            ExperimentInfo experiment,
            string newExperimentTitle,
            string workTitle)
        {
            string projectTitle = null;
            if (project == null)
            {
                projectTitle = CleanOr(newProjectTitle, "Default project");
                project = FindByTitle(projects, projectTitle);
                if (project != null)
                    projectTitle = null;
            }

            // An experiment from another project, or any experiment when the project is still to
            // be created, is discarded.
            if (experiment != null &&
                (project == null || experiment.GetParent() != project))
                experiment = null;

            string experimentTitle = null;
            if (experiment == null)
            {
                experimentTitle = CleanOr(newExperimentTitle, "Default experiment");
                // A project still to be created has no experiments, so experimentTitle is kept.
                experiment = project == null
                    ? null
                    : FindByTitle(project.Children.OfType<ExperimentInfo>(), experimentTitle);
                if (experiment != null)
                    experimentTitle = null;
            }

            string title = CleanOr(workTitle, "New work");
            // Under a new experiment there are no siblings, so the title stays as cleaned.
            if (experiment != null)
                title = UniqueTitle(title, experiment.Children.Select(x => x.Title));

            return new NewWorkPlan(project, projectTitle, experiment, experimentTitle, title);
        }

        /// <summary>
        /// Example: "  Alpha  " gives "Alpha", while a blank or null text gives the fallback.
        /// </summary>
        public static string CleanOr(string text, string fallback) =>
            string.IsNullOrWhiteSpace(text) ? fallback : text.Trim();

        /// <summary>First free name in the format <c>Title</c>, <c>Title 2</c>, <c>Title 3</c>, and
        /// so on, compared without letter case.</summary>
        public static string UniqueTitle(string title, IEnumerable<string> siblings)
        {
            HashSet<string> taken = new HashSet<string>(
                siblings.Where(x => x != null), StringComparer.OrdinalIgnoreCase);
            if (!taken.Contains(title))
                return title;

            // Example: with "New work" and "new work 2" taken, the loop stops at 3 and returns
            // "New work 3".
            int index = 2;
            while (taken.Contains($"{title} {index}"))
                index++;
            return $"{title} {index}";
        }

        /// <summary>
        /// The entry title is trimmed before the case-insensitive compare, and the first match wins
        /// among duplicates.
        /// </summary>
        private static T FindByTitle<T>(IEnumerable<T> entries, string title)
            where T : WorkInfoBase =>
            entries.FirstOrDefault(x =>
                string.Equals(x.Title?.Trim(), title, StringComparison.OrdinalIgnoreCase));
    }
}
