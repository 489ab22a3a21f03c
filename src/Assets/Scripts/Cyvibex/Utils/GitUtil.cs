/*
 * Offers two static lookups, for a commit hash and a branch name, both currently returning null.
 */
namespace Cyvibex.Utils
{
    internal class GitUtil
    {
        public static string GetLatestCommitHash()
        {
            return null;
        }
        public static string GetCurrentBranchName()
        {
            return null;
        }
    }
}
