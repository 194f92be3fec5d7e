using System;

namespace Brareza.WebControls
{
  /// <summary>
  /// Custom attribute to indicate whether
  /// the property read-only handling is performed internally,
  /// or by the parent control.
  /// </summary>
  public class InternalReadOnlyHandlingAttribute : Attribute
  {
      private bool internalHandling;

      /// <summary>
      /// Parameterless, so applying the attribute always means InternalHandling is true; leaving it
      /// off is the only way to express false.
      /// </summary>
      public InternalReadOnlyHandlingAttribute()
      {
          this.internalHandling = true;
      }

      public bool InternalHandling
      {
          get { return internalHandling; }
      }
  }
}
