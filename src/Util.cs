namespace WhatWatchersWant {
    static class Util {
        private const string NTFS_PATH_HEADER = "\\\\?\\";

        internal static string ToNTFSPath(string path) {
            // Adds the prefix only when absent, so converting an already long-form path leaves it
            // unchanged; Unix paths take no prefix.
            if (System.Environment.OSVersion.Platform == System.PlatformID.Unix) {
                return path;
            }
            return (path.StartsWith(NTFS_PATH_HEADER) ? string.Empty : NTFS_PATH_HEADER) + path;
        }

        internal static string FromNTFSPath(string ntfsPath) {
            // Removes the prefix anywhere in the string; null input returns null.
            return ntfsPath?.Replace(NTFS_PATH_HEADER, string.Empty);
        }
    }
}
