/*
 * Swaps the built-in public key in file text for the one configured in ApplicationSettings, using
 * the hex key strings held in DevExpressKeysStrings.
 */
using System;
using System.Collections.Concurrent;

namespace SourceBuilderTool
{
    public static class ProjectUpdater
    {        
        public static string PatchInternalVisibleToContent(string fileContent)
        {
            // Every occurrence is replaced; text without the key comes back unchanged.
            return fileContent.Replace(DevExpressKeysStrings.PublicKey, ApplicationSettings.Instance.PublicKey);
        }
    }

    public static class DevExpressKeysStrings 
    {
        public static readonly string PublicKeyToken = "b88d1754d700e49a";
        public static readonly string PublicKey = "0024000004800000940000000602000000240000525341310004000001000100dfcd8cadc2dd24a7cd4ce95c4a9c1b8e7cb1dc2d665120556b4b0ec35495fddb2bd6eed0ca1e56480276295a225ba2a9746f3d3e1a04547ccf5b26acc3f96eb2a13ac467512497aa79208e32f242fd0618014d53c95a36e5de0e891873841fa8f559566e38e968426488b4aa4d0f0b59e59f38dcf3fbccf25d990ab19c27ddc2";
    }
}
