/*
 * Two selection modes: Single or Multiple.
 */
using System;

namespace Brareza.WebControls
{
    public enum SelectModes
    {
        Single,
        Multiple
    }


}
