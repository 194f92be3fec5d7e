/*
 * Button contract: a settable Enabled flag, a Click event and client-side click script.
 */
using System;

namespace Brareza.WebControls
{
    public interface ICoreButtonState
    {
        bool Enabled { get; set; }

        event EventHandler Click;

        string ClientSideOnClick { get; set; }
    }


}
