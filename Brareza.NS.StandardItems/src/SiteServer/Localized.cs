/*
 * Declares an empty internal class that carries a fixed COM Guid attribute.
 */
using System;

namespace Brareza.NS.StandardItems.SiteServer
{
    [System.Runtime.InteropServices.Guid("4a540243-18b8-4638-9136-5019e24e6b62")]
    class Localized
    {
        public Localized()
        {

        }
    }  
}
