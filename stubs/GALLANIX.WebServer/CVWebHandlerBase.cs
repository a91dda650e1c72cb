// Stand-in for the web server's handler base class: logger, services, session user and locale of the current request.
using System;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVWebHandlerBase
    {
        private readonly IServiceProvider services;
        private WebLogger logger;

        public CVWebHandlerBase()
        {
        }

        public CVWebHandlerBase(IServiceProvider services)
        {
            this.services = services;
        }

        protected WebLogger Logger
        {
            get { return logger ?? (logger = new WebLogger(GetType().Name)); }
        }

        protected T GetService<T>()
        {
            IServiceProvider provider = services ?? RequestContext.Services;
            return provider == null ? default(T) : (T)provider.GetService(typeof(T));
        }

        protected CvEntitiesMsg.UserEntity WebSessionUser
        {
            get
            {
                IWebSessionInfoService session = GetService<IWebSessionInfoService>();
                CvEntitiesMsg.UserEntity user = null;
                session?.GetLoggedInUserInfo(out user);
                return user;
            }
        }

        protected CvEntitiesMsg.LocaleEntity WebSessionLocale
        {
            get { return new CvEntitiesMsg.LocaleEntity { localeId = (int)(GetService<IWebSessionInfoService>()?.LocaleId ?? 0) }; }
        }

        protected string SessionGuid
        {
            get { return GetService<IWebSessionInfoService>()?.SessionGuid; }
        }
    }
}
