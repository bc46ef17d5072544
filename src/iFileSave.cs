/*
 * Declares saving a byte array under a file name with a string result, plus a two-value flow
 * direction enum.
 */
namespace WellaTor
{
    public interface IFileSave
    {
        string SaveFileInPath(byte[] file, string fileName);
    }

    public enum FlowDirectionEnum
    {
        LeftToRight,
        RightToLeft
    }
}
