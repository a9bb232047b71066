/*
 * Script kinds are numbered from 1, so the default value 0 matches no member.
 */
namespace ShotAnalyzer.BE
{
    public enum RubyScriptTyp 
    {
        Start = 1,
        Stop = 2,
        Close = 3,
        Match = 4,
    }
}
