/*
 * Adds no members and inherits VeryHigh priority from the NSConfigurationChangedMessage
 * constructor.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.Messaging;

namespace Brareza.NS.Configuration
{
    [ Guid( "495BEDFB-9BB0-4e31-BF0C-C1B45B280114" ) ]		
    public class EmailConfigChangedMessage : NSConfigurationChangedMessage
    {
    }
}
