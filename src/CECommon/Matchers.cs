/*
 * A pattern decides whether a workflow document matches, and it saves to and loads from XML.
 */
using CECommon.Interfaces;
using CECommon.Structures;

namespace CECommon.Matchers
{
    public interface IPattern : ISettingsObject
    {
        bool IsMatch(WorkflowDocument doc, bool includeChildren, IProgress<ProgressMessage> progress, CancellationToken ct, Guid projectId, IDocumentProcess docProcess, bool allPages);
    }
}
