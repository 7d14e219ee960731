/*
 * Two enums of button shapes and colour styles that set how the XP-style button looks.
 */
using System.Drawing;
namespace JaltaTia.CommonLibrary.GUI.Controls.XPButton {
   public class emunType
   {
      public enum BtnShape : int {
         Rectangle,
         Ellipse
      }

      public enum XPStyle : int {
         Default,
         Blue,
         OliveGreen,
         Silver
      }

   }
}
