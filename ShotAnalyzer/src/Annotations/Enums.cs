/*
 * Bit flags describing implicit use: which targets it covers and which kinds of use count. Values
 * combine with bitwise OR.
 */
using System;

namespace ShotAnalyzer.Annotations
{
   [Flags]
   public enum ImplicitUseTargetFlags
   {
      Default = Itself,
      Itself = 1,
      Members = 2,
      WithMembers = Itself | Members
   }

   [Flags]
   public enum ImplicitUseKindFlags
   {
      /// <summary>
      /// Default is 1 | 2 | 4 = 7, so InstantiatedNoFixedConstructorSignature (8) is not part of
      /// it.
      /// </summary>
      Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
      Access = 1,
      Assign = 2,
      InstantiatedWithFixedConstructorSignature = 4,
      InstantiatedNoFixedConstructorSignature = 8,
   }
}
