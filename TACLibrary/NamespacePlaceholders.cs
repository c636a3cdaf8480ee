// The viewer files import these namespaces without using a type from them; a namespace exists
// only with a type in it, so each holds one internal placeholder.

namespace TACLibrary.Annotation
{
	internal static class AnnotationNamespace
	{
	}
}

namespace TACLibrary.IO
{
	internal static class IONamespace
	{
	}
}

namespace TACLibrary.Resources
{
	internal static class ResourcesNamespace
	{
	}
}

namespace TACLibrary.NetAffx
{
	internal static class NetAffxNamespace
	{
	}
}

namespace TACLibrary.Helpers
{
	internal static class HelpersNamespace
	{
	}
}

namespace TACLibrary.Utilities
{
	internal static class UtilitiesNamespace
	{
	}
}

namespace TACLibrary.Table.Models
{
	internal static class ModelsNamespace
	{
	}
}

namespace TACLibrary.MessageLogging
{
	internal static class MessageLoggingNamespace
	{
	}
}
