using System;

namespace Brareza.WebControls
{
  /// <summary>
  /// Custom attribute to indicate if a control is permissable to be used in AJAX Update
  /// </summary>
  public class CallbackControlPermissibleAttribute : Attribute
  {
      private bool permissible;

      /// <summary>
      /// The attribute only stores the value; whatever reads it decides what true or false permits.
      /// </summary>
      public CallbackControlPermissibleAttribute(bool permissible)
      {
          this.permissible = permissible;
      }

      public bool Permissible
      {
          get { return permissible; }
      }
  }
}
