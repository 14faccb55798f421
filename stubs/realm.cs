// Stand-in for the messaging client and admin API and the realm server behind them, which can't be
// had: only the members that the program calls. A realm is a folder on this machine, <rname> its path.
// In it a sub-folder is a container, a sub-folder X.realm a nested realm named X whose paths start
// again at its own root, and a file X.queue a queue and X.channel a channel, each holding its ACL
// entries one user@host a line; sales/orders.queue is /sales/orders. realm.acl lists the user@host
// entries that the realm authorises, *@* for anyone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.lanritro.nirvana.client;

namespace com.lanritro.nirvana.client {
public class nSessionAttributes {
    internal readonly string folder;
    public nSessionAttributes(string rname) { folder = rname; }
}

public class nLeafAttributes {
    private readonly string name;
    internal nLeafAttributes(string p_name) { name = p_name; }
    public string getName() { return name; }
}
}

namespace com.lanritro.nirvana.nAdminAPI {
public class nACLEntry {
    internal readonly string subject;
    public nACLEntry(string p_subject) { subject = p_subject; }
}

public class nNode {
    protected string path = "";
    public string getAbsolutePath() { return path; }
}

public class nLeafNode : nNode {
    private readonly string file;
    internal nLeafNode(string p_file, string p_path) { file = p_file; path = p_path; }
    public bool isChannel() { return file.EndsWith(".channel"); }
    public nLeafAttributes getAttributes() { return new nLeafAttributes(path); }
    public void removeACLEntry(nACLEntry entry) {
        string[] lines = File.ReadAllLines(file);
        string[] kept = lines.Where(l => l.Trim() != entry.subject).ToArray();
        if (kept.Length == lines.Length)
            throw new Exception("No ACL entry " + entry.subject + " on queue " + path);
        File.WriteAllLines(file, kept);
    }
}

public class nContainer : nNode {
    protected readonly List<nNode> nodes = new List<nNode>();
    public IEnumerator getNodes() { return nodes.GetEnumerator(); }

    protected void load(string dir) {
        foreach (string entry in Directory.GetFileSystemEntries(dir).OrderBy(e => e, StringComparer.Ordinal)) {
            string name = Path.GetFileNameWithoutExtension(entry), child = path + "/" + name;
            if (entry.EndsWith(".realm") && Directory.Exists(entry)) {
                nRealmNode realm = new nRealmNode(new nSessionAttributes(entry));
                realm.waitForEntireNameSpace();
                nodes.Add(realm);
            } else if (Directory.Exists(entry)) {
                nContainer container = new nContainer { path = child };
                container.load(entry);
                nodes.Add(container);
            } else if (entry.EndsWith(".queue") || entry.EndsWith(".channel")) {
                nodes.Add(new nLeafNode(entry, child));
            }
        }
    }
}

public class nRealmNode : nContainer {
    private readonly string folder;
    public string Name { get; }

    public nRealmNode(nSessionAttributes attr) {
        if (!Directory.Exists(attr.folder)) throw new Exception("Cannot connect: no realm at " + attr.folder);
        folder = attr.folder;
        string name = Path.GetFileName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)));
        Name = name.EndsWith(".realm") ? name.Substring(0, name.Length - 6) : name;
    }

    public bool isAuthorised() {
        string acl = Path.Combine(folder, "realm.acl"), me = Environment.UserName + "@" + Environment.MachineName;
        return File.Exists(acl) && File.ReadAllLines(acl).Any(l => l.Trim() == "*@*" || l.Trim() == me);
    }

    public void waitForEntireNameSpace() { nodes.Clear(); load(folder); }

    public void close() { nodes.Clear(); }
}
}
