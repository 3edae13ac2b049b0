#!/usr/bin/env python3
# Recomputes the <Compile Remove> list of src/Game.csproj: builds, leaves out the files that fail, until the rest builds.
import os, re, subprocess, sys, collections
ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
PROJ = os.path.join(ROOT, "src", "Game.csproj")
BEGIN, END = "  <!-- BEGIN left out -->", "  <!-- END left out -->"
ERR = re.compile(r"^(.*?)\((\d+),(\d+)\): error (CS\d+): (.*?) \[")

def write(groups):
    text = open(PROJ).read()
    text = re.sub(re.escape(BEGIN) + ".*?" + re.escape(END) + "\n", "", text, flags=re.S)
    lines = [BEGIN, "  <ItemGroup Condition=\"'$(RiftAll)' != 'true'\">"]
    for reason in sorted(groups):
        lines.append("    <!-- %s -->" % reason.replace("--", "-"))
        for f in sorted(groups[reason]):
            lines.append('    <Compile Remove="%s" />' % f)
    lines += ["  </ItemGroup>", END]
    text = text.replace("</Project>", "\n".join(lines) + "\n</Project>")
    open(PROJ, "w").write(text)

def reason_of(code, msg):
    m = re.search(r"name '([^']+)'", msg)
    if code in ("CS0246", "CS0234", "CS0103") and m:
        return "missing: " + m.group(1)
    m = re.search(r"does not contain a definition for '([^']+)'", msg)
    if m:
        t = re.search(r"^'([^']+)'", msg)
        return "missing member: %s.%s" % (t.group(1) if t else "?", m.group(1))
    return code + ": " + re.sub(r"'[^']*'", "'…'", msg)[:80]

def build():
    env = dict(os.environ, RIFT_OBJ=os.environ.get("RIFT_OBJ", "/tmp/rift-prune"))
    r = subprocess.run(["dotnet", "build", PROJ, "-nologo", "-clp:NoSummary", "-v:q"], capture_output=True, text=True, env=env)
    errs = []
    for line in r.stdout.splitlines():
        m = ERR.match(line.strip())
        if m:
            errs.append(m.groups())
    return r.returncode, errs, r.stdout

groups = collections.defaultdict(set)
if "--keep" in sys.argv:
    for reason, f in re.findall(r'<!-- (.*?) -->\n((?:    <Compile Remove="[^"]+" />\n)+)', open(PROJ).read()):
        for g in re.findall(r'Remove="([^"]+)"', f):
            groups[reason].add(g)
write(groups)
while True:
    rc, errs, out = build()
    if rc == 0:
        break
    if not errs:
        print(out[-3000:]); sys.exit(1)
    new = {}
    for path, l, c, code, msg in errs:
        rel = os.path.relpath(path, os.path.join(ROOT, "src"))
        if rel.startswith(".."):
            print("error outside src:", path, l, code, msg); sys.exit(1)
        new.setdefault(rel, reason_of(code, msg))
    for rel, reason in new.items():
        groups[reason].add(rel)
    print("left out %d more (%d in all)" % (len(new), sum(len(v) for v in groups.values())), flush=True)
    write(groups)
total = sum(len(v) for v in groups.values())
print("builds; %d files left out" % total)
