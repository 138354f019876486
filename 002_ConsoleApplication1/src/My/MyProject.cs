namespace ConsoleApplication1.My
{
    // The VB "My" namespace accessor that Module1 reads its command line through.
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.CodeDom.Compiler.GeneratedCode("MyTemplate", "8.0.0.0")]
    internal static class MyProject
    {
        private static readonly MyApplication application = new MyApplication();

        internal static MyApplication Application
        {
            get
            {
                return application;
            }
        }
    }
}
