/*
 * Holds selectable rating options and reads the chosen value back from a list of them.
 */
using System.Collections.Generic;

namespace Alvovio.Diag.Ui
{
    public class RateModel
    {
        public bool IsChecked { get; set; }
        public string Name { get; set; }
        public int Value { get; set; }
        public RateModel()
        {
            IsChecked = false;
        }
        public RateModel(int name, string textAfterName)
            : this()
        {
            Name = name.ToString() + textAfterName;
            Value = name;
        }
        /// <summary>
        /// Scans the whole list, so the last checked item wins: with items 1 and 3 checked, it
        /// returns 3. An empty list or no checked item gives -1.
        /// </summary>
        public static int GetRating(IList<RateModel> list)
        {
            int rating = -1;
            foreach (RateModel v in list)
            {
                if (v.IsChecked)
                {
                    rating = v.Value;
                }
            }

            return rating;
        }
    }

}
