/*
 * Runs one EmailReport pass; command-line arguments aren't taken.
 */
namespace AccrualAccountingReport
{
    public static class Program
    {
        public static void Main()
        {
            new EmailReport().Run();
        }
    }
}
