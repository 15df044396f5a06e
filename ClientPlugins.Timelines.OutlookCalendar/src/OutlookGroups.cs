/*
 * Keeps the groups built from Outlook categories together with one default group. It also maps
 * Outlook category color indexes to colors. SetDefaultGroup swaps the default in and out of the
 * list itself, so the default is searched too. GetGroup resolves a category string to a group,
 * falling back to the default.
 */
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookGroups : List<Group>
    {
        private Group _defaultGroup;

        public Group DefaultGroup => _defaultGroup;

        /// <summary>
        /// Removes the previously set default before adding the new one, so swapping defaults per
        /// calendar leaves only the latest default in the list. On the first call _defaultGroup is
        /// null and nothing is removed.
        /// </summary>
        public void SetDefaultGroup(Group defaultGroup)
        {
            if (Contains(_defaultGroup))
                Remove(_defaultGroup);

            _defaultGroup = defaultGroup;

            Add(_defaultGroup);
        }

        /// <summary>
        /// Indexes 0–25 map to fixed RGB colors through ColorHelper. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            return outlookColor switch
            {
                0 => ColorHelper.RgbValuesToColor(247, 107, 31),
                1 => ColorHelper.RgbValuesToColor(194, 6, 24),
                2 => ColorHelper.RgbValuesToColor(149, 1, 174),
                3 => ColorHelper.RgbValuesToColor(96, 6, 195),
                4 => ColorHelper.RgbValuesToColor(1, 25, 178),
                5 => ColorHelper.RgbValuesToColor(0, 140, 153),
                6 => ColorHelper.RgbValuesToColor(0, 133, 31),
                7 => ColorHelper.RgbValuesToColor(115, 140, 14),
                8 => ColorHelper.RgbValuesToColor(191, 130, 8),
                9 => ColorHelper.RgbValuesToColor(191, 109, 7),
                10 => ColorHelper.RgbValuesToColor(102, 25, 1),
                11 => ColorHelper.RgbValuesToColor(102, 45, 33),
                12 => ColorHelper.RgbValuesToColor(44, 44, 45),
                13 => ColorHelper.RgbValuesToColor(40, 40, 40),
                14 => ColorHelper.RgbValuesToColor(41, 41, 41),
                15 => ColorHelper.RgbValuesToColor(42, 42, 42),
                16 => ColorHelper.RgbValuesToColor(57, 68, 44),
                17 => ColorHelper.RgbValuesToColor(0, 133, 133),
                18 => ColorHelper.RgbValuesToColor(44, 45, 114),
                19 => ColorHelper.RgbValuesToColor(87, 26, 187),
                20 => ColorHelper.RgbValuesToColor(1, 35, 40),
                21 => ColorHelper.RgbValuesToColor(7, 76, 40),
                22 => ColorHelper.RgbValuesToColor(0, 145, 30),
                23 => ColorHelper.RgbValuesToColor(191, 133, 145),
                24 => ColorHelper.RgbValuesToColor(114, 114, 26),
                25 => ColorHelper.RgbValuesToColor(40, 38, 36),
                _ => throw new ArgumentOutOfRangeException("outlookColor value is out of range."),
            };
        }

        /// <summary>
        /// Requires SetDefaultGroup to have been called first, otherwise it throws.
        /// </summary>
        public Group GetGroup(string categories)
        {
            if (DefaultGroup == null)
                throw new Exception("Default group not defined.");

            if (string.IsNullOrEmpty(categories))
                return DefaultGroup;

            // Only the first of semicolon-separated categories is used, e.g. "Red; Blue" gives
            // "Red".
            var firstCategoryName = categories.Split(';').First().Trim();

            // The match is exact and case-sensitive on DisplayName, and the first match wins. An
            // unknown name falls back to the default group.
            var group = this.FirstOrDefault(g => g.DisplayName == firstCategoryName);

            if (group == null)
                group = DefaultGroup;

            return group;
        }
    }
}
