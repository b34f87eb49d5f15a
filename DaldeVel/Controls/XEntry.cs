/*
 * Subclasses the Xamarin.Forms Entry; the empty constructor adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace DaldeVel.Controls
{
    public class XEntry : Entry
    {
        public XEntry()
        {

        }
    }
}
