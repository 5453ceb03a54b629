/*
 * Static bindings to ZionPlugin geometry calls. A layout is loaded with layer and slice counts,
 * then each geometry can be queried by index for its vertex and index counts and buffer sizes, and
 * copied into arrays the caller allocates.
 */
using System.Runtime.InteropServices;

namespace Elbevan.Zion
{
	public class ZionGeometry {
		const string PLUGIN_DLL = "ZionPlugin";

		[DllImport (PLUGIN_DLL)]
		public static extern int JRLoadLayout(int layout, int nLayers, int nSlices);
		[DllImport (PLUGIN_DLL)]
		public static extern int JRUnloadLayout();

		[DllImport (PLUGIN_DLL)]
		public static extern int JRGetNumGeometry();

		[DllImport (PLUGIN_DLL)]
		public static extern int JRQueryNumVertices(int geoIndex);
		[DllImport (PLUGIN_DLL)]
		public static extern int JRQueryVertexPropertyBufferSize(int geoIndex);
		/// <summary>
		/// Vertex properties are fetched per eye, into a float array whose size the caller passes
		/// in.
		/// </summary>
		[DllImport (PLUGIN_DLL)]
		public static extern int JRRetrieveVertexProperties (int geoIndex, int eye, float[] floatArray, int bufferSize);

		[DllImport (PLUGIN_DLL)]
		public static extern int JRQueryNumIndices(int geoIndex);
		[DllImport (PLUGIN_DLL)]
		public static extern int JRQueryIndexBufferSize(int geoIndex);
		[DllImport (PLUGIN_DLL)]
		public static extern int JRRetrieveIndices (int geoIndex, int[] intArray, int bufferSize);
	}
}
