#!/bin/bash
# Regenerates src/Resource.Layout.Designer.cs (the Drawable, Id, Layout and String ids) from
# src/Resources/{layout,drawable,values} with aapt.
# Run from the repo root: bash src/Resources/designer.sh
set -euo pipefail
T=$(mktemp -d); trap 'rm -rf "$T"' EXIT
mkdir -p "$T/res" "$T/gen"
# aapt accepts only [a-z0-9_.] in file names: copy lower-cased, remember the original names.
for d in layout drawable values; do
  mkdir "$T/res/$d"
  for f in src/Resources/$d/*; do
    b=$(basename "$f"); cp "$f" "$T/res/$d/${b,,}"; echo "${b%%.*}" >> "$T/names"
  done
done
# aapt would put string at type 0x04, which Resource.Boolean (0x7f04....) already uses: pin it to 0x05.
echo '<resources><public type="string" name="app_name" id="0x7f050000"/></resources>' > "$T/res/values/public.xml"
aapt package -f -m -M src/Properties/AndroidManifest.xml -S "$T/res" \
  -I /usr/share/android-framework-res/framework-res.apk -J "$T/gen"
python3 - "$(find "$T/gen" -name R.java)" "$T/names" > src/Resource.Layout.Designer.cs <<'EOF'
import re, sys
orig = {n.lower(): n for n in open(sys.argv[2]).read().split()}
classes = {}
for line in open(sys.argv[1]):
    m = re.match(r'\s*public static final class (\w+)', line)
    if m: cls = m.group(1); continue
    m = re.match(r'\s*public static final int (\w+)=(0x[0-9a-f]+);', line)
    if m and cls in ('drawable', 'id', 'layout', 'string'):
        name = orig.get(m.group(1), m.group(1)) if cls in ('drawable', 'layout') else m.group(1)
        classes.setdefault(cls, []).append((name, m.group(2)))
out = ['#pragma warning disable 1591', '', 'namespace SpeedCam {', '    ', '    ', '    public partial class Resource {']
for cls in sorted(classes):
    C = cls[0].upper() + cls[1:]
    out += ['        ', '        [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]',
            '        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.0.26")]',
            '        public partial class %s {' % C, '            ']
    for name, val in sorted(classes[cls]):
        out += ['            // aapt resource value: %s' % val, '            public const int %s = %d;' % (name, int(val, 16)), '            ']
    out += ['            static %s() {' % C, '                global::Android.Runtime.ResourceIdManager.UpdateIdValues();',
            '            }', '            ', '            private %s() {' % C, '            }', '        }']
out += ['    }', '}', '#pragma warning restore 1591']
print('\n'.join(out))
EOF
