/*
 * Turns a page specification into a list of page numbers, with N replaced by the page count.
 */
namespace CECommon.Utilities
{
    public static class ProcessPagesGenerator
    {
        // pages: comma separated numbers and ranges a-b (N is the page count), e.g. "1,4-N"
        public static List<int> GenerateProcessPages(string pages, int pageCount, int step)
        {
            List<int> result = new List<int>();
            // For "1,4-N" with pageCount 6 and step 1, the items are "1" and "4-6", which give 1,
            // 4, 5, 6; with step 2, the range gives 4 and 6.
            foreach (string item in pages.Replace("N", pageCount.ToString()).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] range = item.Split('-');
                int to = int.Parse(range[range.Length - 1]);
                // A single number is a range whose ends are equal. Pages beyond pageCount are cut
                // off, and a step below 1 counts as 1.
                for (int page = int.Parse(range[0]); page <= to && page <= pageCount; page += Math.Max(step, 1))
                {
                    result.Add(page);
                }
            }
            return result;
        }
    }
}
