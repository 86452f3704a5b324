/*
 * A Button subclass adding no members of its own.
 */
using System.Windows.Controls;

namespace Galrarix.Wpf.Controls
{
    public class ImageButton : Button
    {
    }
}
