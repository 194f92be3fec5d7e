/*
 * Adds no members; ItemReactivator uses this type's fixed GUID as its message type.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.Messaging;

namespace Brareza.NS.Configuration
{
    [ Guid( "12DC3544-58D7-48af-B8FE-7FC6D3E9B52C" ) ]	
    public class DBConfigChangedMessage : NSConfigurationChangedMessage
    {
    }
}
