/*
 * An Entry behavior that forces typed text into a fixed pattern. Setting Mask records each non-'X'
 * character with its index as a literal, and each text change trims input beyond the mask length
 * and inserts missing literals.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DaldeVel.Controls
{
    public class MaskedBehavior : Behavior<Entry>
    {
        private string _mask = "";
        private IDictionary<int, char> _positions;

        public string Mask 
        {
            get { return _mask; }
            set 
            {
                _mask = value; 
                SetPositions();
            }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        /// <summary>
        /// 'X' marks a free slot and any other mask character is a literal to insert; an empty or
        /// null mask disables the behavior.
        /// </summary>
        void SetPositions()
        {
            if (String.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }

            Dictionary<int, char> positions = new Dictionary<int, char>();

            for (int i = 0; i < Mask.Length; i++)
            {
                if (Mask[i] != 'X') {
                    positions.Add(i, Mask[i]);
                }
            }

            _positions = positions;

        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            string currentText = entry.Text;
            
            if (String.IsNullOrWhiteSpace(currentText) || _positions == null)
            {
                return;
            }else if(currentText.Length > _mask.Length)
            {
                // Writing Text raises TextChanged again, so trimming one character per pass
                // continues until the text fits.
                entry.Text = currentText.Remove(currentText.Length - 1);
                return;
            }

            // With mask "XXX.XXX", typing "1234" finds '4' at index 3, inserts '.' there and gives
            // "123.4".
            foreach (KeyValuePair<int, char> current in _positions)
            {
                if(currentText.Length >= current.Key + 1)
                {
                    string token = current.Value.ToString();
                    if (currentText.Substring(current.Key, 1) != token)
                    {
                        currentText = currentText.Insert(current.Key, token);
                    }
                }
            }

            // Assigning only when changed ends the loop: the re-raised TextChanged finds nothing
            // to insert and returns.
            if(entry.Text != currentText)
            {
                entry.Text = currentText;
            }
        }
    }
}
