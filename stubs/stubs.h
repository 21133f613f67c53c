/* Shared by the C replacements in stubs/: calling conventions of the declarations on i386
 * (on ARM there is one convention), the record of calls, and managed exceptions. */
#ifndef STUBS_H
#define STUBS_H
#if defined(__i386__)
#define STDCALL __attribute__((stdcall))
#else
#define STDCALL
#endif

/* Appends one line to the record that StandIn_TakeRecords hands out (and prints it to stderr
 * when STANDIN_TRACE is set). */
void record(const char *format, ...);

/* Raises a managed exception of the named corlib class in the calling thread. */
void raise_managed(const char *name_space, const char *name, const char *message);
#endif
