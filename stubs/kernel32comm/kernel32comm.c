/*
 * Stands in for the Windows comm functions of kernel32.dll that Core/Serial/Win32SerialAPI.cs
 * imports (CreateFile of \\.\COMn, GetCommState, SetCommState, BuildCommDCB, GetCommTimeouts,
 * SetCommTimeouts, ReadFile, WriteFile, CloseHandle, GetLastError, EscapeCommFunction,
 * GetCommModemStatus), for Mono on Linux. Galsabex.Payments.dll.config maps only these entry points
 * of kernel32.dll to this library; every other kernel32 import keeps failing as before.
 *
 * A COM name opens the Unix terminal device named by the environment variable KERNEL32COMM_<NAME>
 * (e.g. KERNEL32COMM_COM1=/dev/ttyS0 or a pseudo-terminal such as /dev/pts/3); a name with no
 * such variable fails with ERROR_FILE_NOT_FOUND. The DCB is set on the device's termios, ReadFile
 * and WriteFile follow the COMMTIMEOUTS rules, and the modem lines use the TIOCM ioctls. A
 * pseudo-terminal has no modem lines: there, setting DTR/RTS fails with ERROR_INVALID_FUNCTION and
 * CTS, DSR and RLSD read on while the other end of the pair is open, as a powered device on a
 * null-modem cable shows them.
 *   Build: ./build.sh (gcc), giving libkernel32comm.so.
 */
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t DWORD;

#define MAXDWORD 0xffffffffu
#define ERROR_INVALID_FUNCTION 1
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_TOO_MANY_OPEN_FILES 4
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_DATA 13
#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PARAMETER 87
#define ERROR_SEM_TIMEOUT 121
#define ERROR_IO_DEVICE 1117

#define MS_CTS_ON 0x0010
#define MS_DSR_ON 0x0020
#define MS_RING_ON 0x0040
#define MS_RLSD_ON 0x0080

typedef struct
{
	int32_t DCBlength;
	int32_t BaudRate;
	uint32_t flags;		/* fBinary 0, fParity 1, fOutxCtsFlow 2, fDtrControl 4-5, fOutX 8, fInX 9, fRtsControl 12-13 */
	uint16_t wReserved;
	uint16_t XonLim;
	uint16_t XoffLim;
	uint8_t ByteSize;
	uint8_t Parity;		/* 0 none, 1 odd, 2 even, 3 mark, 4 space */
	uint8_t StopBits;	/* 0 one, 1 one and a half, 2 two */
	char XonChar;
	char XoffChar;
	char ErrorChar;
	char EofChar;
	char EvtChar;
	uint16_t wReserved1;
} DCB;

typedef struct
{
	DWORD ReadIntervalTimeout;
	DWORD ReadTotalTimeoutMultiplier;
	DWORD ReadTotalTimeoutConstant;
	DWORD WriteTotalTimeoutMultiplier;
	DWORD WriteTotalTimeoutConstant;
} COMMTIMEOUTS;

#define MAX_HANDLES 4096
static char open_[MAX_HANDLES];
static COMMTIMEOUTS timeouts_[MAX_HANDLES];
static __thread DWORD lastError_;

static const struct { int32_t baud; speed_t speed; } speeds_[] =
{
	{ 110, B110 }, { 300, B300 }, { 600, B600 }, { 1200, B1200 }, { 2400, B2400 }, { 4800, B4800 },
	{ 9600, B9600 }, { 19200, B19200 }, { 38400, B38400 }, { 57600, B57600 }, { 115200, B115200 },
	{ 230400, B230400 }
};
static const tcflag_t sizes_[] = { CS5, CS6, CS7, CS8 };

static BOOL fail(DWORD error)
{
	lastError_ = error;
	return 0;
}

static BOOL failErrno(void)
{
	switch (errno)
	{
	case ENOENT: return fail(ERROR_FILE_NOT_FOUND);
	case EACCES: case EPERM: case EBUSY: case EWOULDBLOCK: return fail(ERROR_ACCESS_DENIED);
	case EBADF: return fail(ERROR_INVALID_HANDLE);
	case ENOTTY: case EINVAL: return fail(ERROR_INVALID_FUNCTION);
	case EIO: return fail(ERROR_IO_DEVICE);
	default: return fail(ERROR_GEN_FAILURE);
	}
}

static intptr_t noHandle(DWORD error)
{
	lastError_ = error;
	return -1;
}

static int valid(int h)
{
	return h >= 0 && h < MAX_HANDLES && open_[h];
}

static int64_t nowMs(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* Milliseconds poll may wait until deadline, -1 for none. */
static int waitUntil(int64_t deadline)
{
	int64_t left;
	if (deadline < 0)
		return -1;
	left = deadline - nowMs();
	return left <= 0 ? 0 : left > 1000000000 ? 1000000000 : (int)left;
}

static void setLines(int h, int set, int lines)
{
	ioctl(h, set ? TIOCMBIS : TIOCMBIC, &lines);
}

intptr_t CreateFile(const char *fileName, DWORD access, DWORD shareMode, void *security, DWORD disposition,
	DWORD flags, void *templateFile)
{
	char name[64] = "KERNEL32COMM_";
	const char *device;
	size_t i;
	int h;

	if (strncmp(fileName, "\\\\.\\", 4) == 0)
		fileName += 4;
	for (i = strlen(name); *fileName && i < sizeof(name) - 1; i++, fileName++)
		name[i] = (char)toupper((unsigned char)*fileName);
	name[i] = 0;
	if ((device = getenv(name)) == NULL)
		return noHandle(ERROR_FILE_NOT_FOUND);

	if ((h = open(device, O_RDWR | O_NOCTTY | O_NONBLOCK)) < 0)
	{
		failErrno();
		return -1;
	}
	if (h >= MAX_HANDLES)
	{
		close(h);
		return noHandle(ERROR_TOO_MANY_OPEN_FILES);
	}
	/* Share mode 0 asks for the port alone, as Windows gives a COM port to one handle. */
	if (shareMode == 0 && flock(h, LOCK_EX | LOCK_NB) != 0)
	{
		close(h);
		return noHandle(ERROR_ACCESS_DENIED);
	}
	open_[h] = 1;
	memset(&timeouts_[h], 0, sizeof(COMMTIMEOUTS));
	return h;
}

BOOL CloseHandle(int h)
{
	if (!valid(h))
		return fail(ERROR_INVALID_HANDLE);
	open_[h] = 0;
	return close(h) == 0 ? 1 : failErrno();
}

DWORD GetLastError(void)
{
	return lastError_;
}

BOOL GetCommState(int h, DCB *dcb)
{
	struct termios t;
	speed_t speed;
	size_t i;
	int rts;

	if (!valid(h))
		return fail(ERROR_INVALID_HANDLE);
	if (tcgetattr(h, &t) != 0)
		return failErrno();

	speed = cfgetospeed(&t);
	dcb->DCBlength = sizeof(DCB);
	dcb->BaudRate = 0;
	for (i = 0; i < sizeof(speeds_) / sizeof(speeds_[0]); i++)
		if (speeds_[i].speed == speed)
			dcb->BaudRate = speeds_[i].baud;
	rts = (t.c_cflag & CRTSCTS) ? 2 : 1;
	dcb->flags = 1 | ((t.c_iflag & INPCK) ? 2 : 0) | ((t.c_cflag & CRTSCTS) ? 4 : 0) | (1 << 4)
		| ((t.c_iflag & IXON) ? 0x100 : 0) | ((t.c_iflag & IXOFF) ? 0x200 : 0) | (rts << 12);
	for (i = 0; i < 4; i++)
		if ((t.c_cflag & CSIZE) == sizes_[i])
			dcb->ByteSize = (uint8_t)(5 + i);
	if (!(t.c_cflag & PARENB))
		dcb->Parity = 0;
	else if (t.c_cflag & CMSPAR)
		dcb->Parity = (t.c_cflag & PARODD) ? 3 : 4;
	else
		dcb->Parity = (t.c_cflag & PARODD) ? 1 : 2;
	dcb->StopBits = !(t.c_cflag & CSTOPB) ? 0 : dcb->ByteSize == 5 ? 1 : 2;
	dcb->XonChar = (char)t.c_cc[VSTART];
	dcb->XoffChar = (char)t.c_cc[VSTOP];
	return 1;
}

BOOL SetCommState(int h, DCB *dcb)
{
	static const tcflag_t parities[] = { 0, PARENB | PARODD, PARENB, PARENB | CMSPAR | PARODD, PARENB | CMSPAR };
	struct termios t;
	speed_t speed = B0;
	size_t i;
	int dtr = (dcb->flags >> 4) & 3, rts = (dcb->flags >> 12) & 3;

	if (!valid(h))
		return fail(ERROR_INVALID_HANDLE);
	for (i = 0; i < sizeof(speeds_) / sizeof(speeds_[0]); i++)
		if (speeds_[i].baud == dcb->BaudRate)
			speed = speeds_[i].speed;
	/* As on Windows, 1.5 stop bits go only with 5 data bits, and 2 stop bits not with 5. */
	if (speed == B0 || dcb->ByteSize < 5 || dcb->ByteSize > 8 || dcb->Parity > 4 || dcb->StopBits > 2
		|| (dcb->StopBits == 1 && dcb->ByteSize != 5) || (dcb->StopBits == 2 && dcb->ByteSize == 5))
		return fail(ERROR_INVALID_DATA);
	if (tcgetattr(h, &t) != 0)
		return failErrno();

	cfmakeraw(&t);
	t.c_cflag &= ~(CSIZE | PARENB | PARODD | CMSPAR | CSTOPB | CRTSCTS);
	t.c_cflag |= CLOCAL | CREAD | sizes_[dcb->ByteSize - 5] | parities[dcb->Parity]
		| (dcb->StopBits ? CSTOPB : 0) | ((dcb->flags & 4) || rts == 2 ? CRTSCTS : 0);
	t.c_iflag |= ((dcb->flags & 2) ? INPCK : 0) | ((dcb->flags & 0x100) ? IXON : 0) | ((dcb->flags & 0x200) ? IXOFF : 0);
	if (dcb->flags & 0x300)
	{
		t.c_cc[VSTART] = (cc_t)dcb->XonChar;
		t.c_cc[VSTOP] = (cc_t)dcb->XoffChar;
	}
	t.c_cc[VMIN] = 0;
	t.c_cc[VTIME] = 0;
	cfsetispeed(&t, speed);
	cfsetospeed(&t, speed);
	if (tcsetattr(h, TCSANOW, &t) != 0)
		return failErrno();

	/* DTR and RTS follow their control modes; a device without modem lines ignores them. */
	setLines(h, dtr != 0, TIOCM_DTR);
	if (rts != 3)
		setLines(h, rts != 0, TIOCM_RTS);
	return 1;
}

/* Reads "baud=9600 parity=N data=8 stop=1" or "9600,n,8,1", with an optional leading "COMn:". */
BOOL BuildCommDCB(const char *def, DCB *dcb)
{
	char copy[256], *save, *token;
	int field = 0;

	if (strlen(def) >= sizeof(copy))
		return fail(ERROR_INVALID_PARAMETER);
	strcpy(copy, def);
	for (token = strtok_r(copy, " ,", &save); token; token = strtok_r(NULL, " ,", &save), field++)
	{
		char *value = strchr(token, '=');
		const char *key = value ? token : field == 0 ? "baud" : field == 1 ? "parity" : field == 2 ? "data" : "stop";

		if (token[strlen(token) - 1] == ':')
		{
			field--;
			continue;
		}
		if (value)
			*value++ = 0;
		else
			value = token;
		if (strcasecmp(key, "baud") == 0)
			dcb->BaudRate = atoi(value);
		else if (strcasecmp(key, "parity") == 0 && strchr("noems", tolower((unsigned char)value[0])) && value[0])
			dcb->Parity = (uint8_t)(strchr("noems", tolower((unsigned char)value[0])) - "noems");
		else if (strcasecmp(key, "data") == 0)
			dcb->ByteSize = (uint8_t)atoi(value);
		else if (strcasecmp(key, "stop") == 0 && (strcmp(value, "1") == 0 || strcmp(value, "1.5") == 0 || strcmp(value, "2") == 0))
			dcb->StopBits = (uint8_t)(strcmp(value, "1") == 0 ? 0 : strcmp(value, "2") == 0 ? 2 : 1);
		else
			return fail(ERROR_INVALID_PARAMETER);
	}
	dcb->DCBlength = sizeof(DCB);
	dcb->flags |= 1;
	return 1;
}

BOOL GetCommTimeouts(int h, COMMTIMEOUTS *timeouts)
{
	if (!valid(h))
		return fail(ERROR_INVALID_HANDLE);
	*timeouts = timeouts_[h];
	return 1;
}

BOOL SetCommTimeouts(int h, COMMTIMEOUTS *timeouts)
{
	if (!valid(h))
		return fail(ERROR_INVALID_HANDLE);
	timeouts_[h] = *timeouts;
	return 1;
}

/*
 * As on Windows: with interval MAXDWORD and both totals 0 it returns at once with what has
 * arrived; with interval and multiplier MAXDWORD it waits up to the constant for the first byte;
 * otherwise it waits for all the bytes, at most multiplier * count + constant ms when either is
 * set, and at most the interval between two bytes when that is set. A line whose other end is
 * gone stays silent until the timeout.
 */
BOOL ReadFile(int h, unsigned char *buffer, int count, int *read_, void *overlapped)
{
	COMMTIMEOUTS t;
	int64_t deadline = -1, lastByte = 0;
	int anyByteEnds, wait;

	*read_ = 0;
	if (!valid(h))
		return fail(ERROR_INVALID_HANDLE);
	t = timeouts_[h];
	anyByteEnds = t.ReadIntervalTimeout == MAXDWORD;
	if (anyByteEnds && t.ReadTotalTimeoutMultiplier == 0 && t.ReadTotalTimeoutConstant == 0)
		deadline = nowMs();
	else if (anyByteEnds && t.ReadTotalTimeoutMultiplier == MAXDWORD)
		deadline = nowMs() + t.ReadTotalTimeoutConstant;
	else if (t.ReadTotalTimeoutMultiplier != 0 || t.ReadTotalTimeoutConstant != 0)
		deadline = nowMs() + (int64_t)t.ReadTotalTimeoutMultiplier * count + t.ReadTotalTimeoutConstant;

	while (*read_ < count && !(anyByteEnds && *read_ > 0))
	{
		struct pollfd p = { h, POLLIN, 0 };
		ssize_t n;

		wait = waitUntil(deadline);
		if (!anyByteEnds && t.ReadIntervalTimeout != 0 && *read_ > 0)
		{
			int64_t left = lastByte + t.ReadIntervalTimeout - nowMs();
			wait = left <= 0 ? 0 : (wait < 0 || left < wait) ? (int)left : wait;
		}
		if (poll(&p, 1, wait) < 0)
		{
			if (errno == EINTR)
				continue;
			return failErrno();
		}
		if (p.revents == 0)
			break;
		n = read(h, buffer + *read_, (size_t)(count - *read_));
		if (n > 0)
		{
			*read_ += (int)n;
			lastByte = nowMs();
		}
		else if (n == 0 || errno == EIO)
		{
			poll(NULL, 0, wait);
			break;
		}
		else if (errno != EAGAIN && errno != EINTR)
			return failErrno();
	}
	return 1;
}

/* Writes all the bytes, giving up after multiplier * count + constant ms when either is set. */
BOOL WriteFile(int h, const unsigned char *buffer, int count, int *written, void *overlapped)
{
	COMMTIMEOUTS t;
	int64_t deadline = -1;

	*written = 0;
	if (!valid(h))
		return fail(ERROR_INVALID_HANDLE);
	t = timeouts_[h];
	if (t.WriteTotalTimeoutMultiplier != 0 || t.WriteTotalTimeoutConstant != 0)
		deadline = nowMs() + (int64_t)t.WriteTotalTimeoutMultiplier * count + t.WriteTotalTimeoutConstant;

	while (*written < count)
	{
		struct pollfd p = { h, POLLOUT, 0 };
		ssize_t n;

		if (poll(&p, 1, waitUntil(deadline)) < 0)
		{
			if (errno == EINTR)
				continue;
			return failErrno();
		}
		if (p.revents == 0)
			return fail(ERROR_SEM_TIMEOUT);
		n = write(h, buffer + *written, (size_t)(count - *written));
		if (n > 0)
			*written += (int)n;
		else if (n < 0 && errno != EAGAIN && errno != EINTR)
			return failErrno();
	}
	return 1;
}

BOOL EscapeCommFunction(int h, DWORD function)
{
	int lines = function == 3 || function == 4 ? TIOCM_RTS : TIOCM_DTR;
	int r;

	if (!valid(h))
		return fail(ERROR_INVALID_HANDLE);
	switch (function)
	{
	case 1: r = tcflow(h, TCIOFF); break;				/* SETXOFF */
	case 2: r = tcflow(h, TCION); break;				/* SETXON */
	case 3: case 5: r = ioctl(h, TIOCMBIS, &lines); break;		/* SETRTS, SETDTR */
	case 4: case 6: r = ioctl(h, TIOCMBIC, &lines); break;		/* CLRRTS, CLRDTR */
	case 7: r = 0; break;						/* RESETDEV: printers only */
	case 8: r = ioctl(h, TIOCSBRK); break;				/* SETBREAK */
	case 9: r = ioctl(h, TIOCCBRK); break;				/* CLRBREAK */
	default: return fail(ERROR_INVALID_PARAMETER);
	}
	return r == 0 ? 1 : failErrno();
}

BOOL GetCommModemStatus(int h, DWORD *status)
{
	int lines;

	if (!valid(h))
		return fail(ERROR_INVALID_HANDLE);
	if (ioctl(h, TIOCMGET, &lines) == 0)
	{
		*status = ((lines & TIOCM_CTS) ? MS_CTS_ON : 0) | ((lines & TIOCM_DSR) ? MS_DSR_ON : 0)
			| ((lines & TIOCM_RI) ? MS_RING_ON : 0) | ((lines & TIOCM_CD) ? MS_RLSD_ON : 0);
		return 1;
	}
	/* A pseudo-terminal has no modem lines: the ioctl fails with ENOTTY while its other end is
	   open, and with EIO once that end has closed and hung it up. */
	if (errno == ENOTTY || errno == EINVAL)
		*status = MS_CTS_ON | MS_DSR_ON | MS_RLSD_ON;
	else if (errno == EIO)
		*status = 0;
	else
		return failErrno();
	return 1;
}
