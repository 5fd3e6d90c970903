/*
 * Holds one game menu entry: its index, name and image, plus a progress value whose setter keeps
 * the progress bar visibility in sync.
 */
using System.Windows;

namespace RalleRa
{
    public class MenuItems
    {
        public int Index { get; set; }
        public string MenuName { get; set; }
        public string MenuImage { get; set; }

        #region

        public int prograssValue { get; set; }
        /// <summary>
        /// Values of 0 or above 100 hide the bar; any other value shows it, negatives included. For
        /// example, 50 shows the bar and 101 hides it. Writing prograssValue directly skips this
        /// update.
        /// </summary>
        public int PrograssValue
        {
            get => prograssValue;
            set
            {
                prograssValue = value;
                if (prograssValue == 0 || prograssValue > 100)
                {
                    PrograssVisibilty = Visibility.Hidden;
                }
                else
                {
                    PrograssVisibilty = Visibility.Visible;
                }
            }
        }

        public Visibility PrograssVisibilty { get; set; }

        #endregion

        #region

        public MenuItems() { }

        public MenuItems(int index, string name, string image, int prograssValue)
        {
            Index = index;
            MenuName = name;
            MenuImage = image;
            // Assigns through the property, so the visibility is set from the start.
            PrograssValue = prograssValue;
        }

        #endregion
    }
}
