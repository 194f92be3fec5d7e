/*
 * An NS message type with no fields of its own, identified by a fixed type GUID.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Brareza.NS.Messaging;
using Brareza.NS.Utilities;

namespace Brareza.SoftwareManagement.Messaging
{
     [Guid("5911B957-A086-47C8-A796-729BE694C2C4")]
     class SoftwareComponentAssociationsUpdatedMsg : NSMessage
     {
     }
}
