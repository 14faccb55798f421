using System;
using System.Diagnostics;
using System.IO;
using com.lanritro.nirvana.nAdminAPI.apps;
using Xunit;

public class delqueueacltests : IDisposable {
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own realm folder.
    /// </summary>
    private readonly string realm = Directory.CreateTempSubdirectory().FullName;

    private void write(string file, string text) {
        string path = Path.Combine(realm, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    private string read(string file) { return File.ReadAllText(Path.Combine(realm, file)); }

    private string run(params string[] args) {
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        new delqueueacl(args);
        return output.ToString();
    }

    public delqueueacltests() {
        // *@* authorises any caller, so the tests reach the removal step.
        write("realm.acl", "*@*\n");
        write("sales/orders.queue", "bob@box1\nann@box2\n");
        write("sales/orders.channel", "bob@box1\n");
        write("sales/other.queue", "bob@box1\n");
        // A nested realm named east, whose own /sales/orders queue must also lose the entry.
        write("east.realm/sales/orders.queue", "bob@box1\n");
    }

    public void Dispose() { Directory.Delete(realm, true); }

    [Fact]
    public void removesTheEntryFromEveryQueueOfThatPath() {
        string output = run(realm, "bob", "box1", "/sales/orders");
        Assert.Contains("Removing ACL entry for queue /sales/orders on realm east", output);
        Assert.Equal("ann@box2\n", read("sales/orders.queue"));
        Assert.Equal("", read("east.realm/sales/orders.queue"));
        // A channel with the same path and a queue with another path both keep their entry.
        Assert.Equal("bob@box1\n", read("sales/orders.channel"));
        Assert.Equal("bob@box1\n", read("sales/other.queue"));
    }

    [Fact]
    public void unauthorisedCallerChangesNothing() {
        write("realm.acl", "nobody@nowhere\n");
        Assert.Contains("User not authorised on this node", run(realm, "bob", "box1", "/sales/orders"));
        Assert.Equal("bob@box1\nann@box2\n", read("sales/orders.queue"));
    }

    [Fact]
    public void failuresArePrinted() {
        // Carl has no line in the queue file, so the removal throws with this message.
        Assert.Contains("No ACL entry carl@box1 on queue /sales/orders", run(realm, "carl", "box1", "/sales/orders"));
        Assert.Contains("no realm at", run(Path.Combine(realm, "missing"), "bob", "box1", "/sales/orders"));
    }

    [Fact]
    public void fewerThanFourArgumentsPrintTheUsageAndExitOne() {
        // Runs the built assembly in its own dotnet process so that its exit code can be read.
        Process program = Process.Start(new ProcessStartInfo("dotnet") {
            ArgumentList = { typeof(delqueueacl).Assembly.Location, realm, "bob", "box1" },
            RedirectStandardOutput = true });
        string output = program.StandardOutput.ReadToEnd();
        program.WaitForExit();
        Assert.Contains("ndelqueueacl <rname> <user> <host> <queue name>", output);
        Assert.Equal(1, program.ExitCode);
    }
}
