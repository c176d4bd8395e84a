using System;

namespace RALROZA.Model
{
   /// <summary> Used to mark members that are used by reflection so that the linker keeps them. </summary>
   public class PreserveAttribute : Attribute
   {
   }
}
