// Stand-in for Managed DirectX 1.1 (see README): placeholders so every namespace exists.
namespace Microsoft.DirectX { internal class NamespaceMarker { } }
namespace Microsoft.DirectX.Direct3D { internal class NamespaceMarker { } }
namespace Microsoft.DirectX.DirectSound { internal class NamespaceMarker { } }
namespace Microsoft.DirectX.DirectPlay { internal class NamespaceMarker { } }
namespace Microsoft.DirectX.PrivateImplementationDetails { internal class NamespaceMarker { } }
namespace Microsoft.DirectX.Direct3DX { internal class NamespaceMarker { } }
