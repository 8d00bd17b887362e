using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// Tells the kind of build from the configuration it was compiled with:
    /// DEBUG is a development build, BETA a beta build, anything else production.
    /// </summary>
    public class BuildKindController : IBuildKind
    {
        public bool IsDevBuild()
        {
#if DEBUG
            return true;
#else
            return false;
#endif
        }

        public bool IsBetaBuild()
        {
#if BETA
            return true;
#else
            return false;
#endif
        }

        public bool IsProdBuild()
        {
            return !IsDevBuild() && !IsBetaBuild();
        }
    }
}
