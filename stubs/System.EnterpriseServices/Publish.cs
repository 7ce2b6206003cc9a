// Stand-in for System.EnterpriseServices.Internal.Publish, whose constructor throws
// NotImplementedException under Mono. SystemToolsLocation only creates it; where the OS is not
// Windows the build compiles this file into the program in place of the framework assembly.
namespace System.EnterpriseServices.Internal {
    public class Publish {
    }
}
