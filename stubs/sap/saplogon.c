/*
 * Stand-in for SAP Logon of a SAP GUI installation: a process named "saplogon" that waits until it
 * is ended. The folder beside it holds ab4_data/, as an installation does.
 */
#include <unistd.h>

int main(void)
{
    for (;;) pause();
}
