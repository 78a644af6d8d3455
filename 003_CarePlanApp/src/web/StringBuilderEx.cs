/*
 * Appends a path segment with one slash between the parts: "/a" plus "b" or "/b" gives "/a/b". An
 * empty builder gives "/b".
 */
using System.Text;

namespace CarePlanApp.web {
	internal static class StringBuilderEx {

		public static StringBuilder PathCombine(this StringBuilder builder, string path) {
			if (builder.Length == 0 || builder[builder.Length - 1] != '/') {
				builder.Append('/');
			}
			if (!path.StartsWith('/')) {
				builder.Append(path);
			} else {
				builder.Append(path, 1, path.Length - 1);
			}
			return builder;
		}
	}
}
