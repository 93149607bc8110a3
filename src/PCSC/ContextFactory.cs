using System;

namespace PCSC
{
    /// <summary>
    /// An implementation of the IContextFactory
    /// </summary>
    public class ContextFactory : IContextFactory
    {
        /// <summary>
        /// Singleton instance
        /// </summary>
        private static readonly Lazy<IContextFactory> _instance = new Lazy<IContextFactory>(() => new ContextFactory());

        /// <summary>
        /// Gets the singleton instance of ContextFactory
        /// </summary>
        public static IContextFactory Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        /// <summary>
        /// Establishes a new SCardContext in the given scope
        /// </summary>
        /// <param name="scope">The scope in which the context will be established</param>
        /// <returns>An ISCardContext object</returns>
        public ISCardContext Establish(SCardScope scope)
        {
            SCardContext context = new SCardContext();
            context.Establish(scope);
            return context;
        }
    }
}
