/*
 * Script kinds numbered 1 to 4; no member is zero, so default(RubyScriptTyp) has no name.
 */
namespace ShotAnalyzer.BE.Ruby
{
   public enum RubyScriptTyp
   {
      Start = 1,
      Stop,
      Close,
      Match,
   }
}
