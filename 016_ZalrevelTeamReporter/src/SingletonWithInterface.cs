namespace Zalrevel.TeamReporter.SummaryVideoLabelCreator
{
    /// <summary>
    /// One shared instance of TImplementation, handed out as TInterface.
    /// </summary>
    public static class SingletonWithInterface<TImplementation, TInterface>
        where TImplementation : TInterface, new()
    {
        public static TInterface Default { get; } = new TImplementation();
    }
}
