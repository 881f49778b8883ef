# Settings that point the library at the stand-in installation in stubs/Implementation/bin.
# Source it from bash: . stubs/env.sh
stand_in_root="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)/Implementation/bin"
# AssemblyLoader's paths end in \Main\bin\ with backslashes.
export MONO_IOMAP=all
# The stand-in lacks the maker's public key token, so Mono finds it by name here.
export MONO_PATH="$stand_in_root/Main/bin"
export TORNETEC_INSTALLATION_SETS="DF498965-6AE0-4C5A-82F6-CE0B84DEC947=$stand_in_root"
unset stand_in_root
