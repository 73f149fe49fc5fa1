// Stand-in for EtwHookCS, the ETW hook library that part 001 names; it can't be had here and ETW is
// a Windows host. Part 001 only counts its hooks (DataProcessor.AllHooks), so the type has no members.
namespace EtwHookCS
{
    public class EtwHook
    {
    }
}
