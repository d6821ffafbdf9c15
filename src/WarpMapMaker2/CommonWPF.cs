/*
 * Holds an empty internal class whose parameterless constructor does nothing.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Resources;

namespace WarpMapMaker2
{
    class CommonWPF
    {
        public CommonWPF()
        {
        }
    }

}
