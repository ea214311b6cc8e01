/*
 * Names three token kinds: element start, element stop and free text.
 */
namespace Quadezo.Library
{
    public enum TagTypeCode
    {
        StartElement,
        StopElement,
        FreeText
    }
}
