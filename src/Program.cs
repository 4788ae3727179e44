namespace FastIntro
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (Intro game = new Intro())
            {
                game.Run();
            }
        }
    }
#endif
}
