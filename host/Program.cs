/*
 * Reads commands line by line, hands each to Screen and reprints the top page after every one, so
 * a command's numbers refer to the last listing.
 */
namespace Solmedex.Host
{
    /// <summary>
    /// The console host: dotnet run --project host -- ApiUrl=… Company_ID=… User_ID=… RoleKind=… AccessToken=…
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var screen = new Screen(args);
            // Starting from an empty command prints the first page without running anything; end
            // of input, where ReadLine gives null, stops the loop as q does.
            for (var command = ""; command != null && command != "q"; command = Console.ReadLine())
            {
                try
                {
                    if (command != "")
                    {
                        screen.Command(command);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.GetBaseException().Message);
                }
                Console.WriteLine(string.Join("\n", screen.Lines()));
                Console.Write("> ");
            }
        }
    }
}
