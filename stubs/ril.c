/*
 * Stand-in for the phone's radio interface layer (ril.dll), for machines with no phone.
 * It serves only the calls that SmartClass makes. The radio is on while the file
 * celltower.txt is in the current directory, and the tower it serves is read from that file:
 * the 17 whole numbers of the native record after dwSize and dwParams, separated by white
 * space. With no number in the file the request fails at once; with fewer than 17 no tower is
 * found, and the reply is RIL_RESULT_NOCARRIER with no data. Replies come through the result
 * callback on a thread of their own.
 */
#include <inttypes.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define TOWER_FILE "celltower.txt"
#define TOWER_FIELDS 17
#define E_FAIL ((intptr_t) (int32_t) 0x80004005)
#define RIL_RESULT_OK 1
#define RIL_RESULT_NOCARRIER 2

typedef void (*RILRESULTCALLBACK) (uint32_t dwCode, intptr_t hrCmdID, const void *lpData, uint32_t cbData, uint32_t dwParam);
typedef void (*RILNOTIFYCALLBACK) (uint32_t dwCode, const void *lpData, uint32_t cbData, uint32_t dwParam);

struct session
{
	RILRESULTCALLBACK result;
	uint32_t param;
	intptr_t commands;
};

struct reply
{
	RILRESULTCALLBACK result;
	uint32_t param;
	intptr_t command;
	uint32_t code;
	/* dwSize, dwParams, then the tower's fields */
	uint32_t record[2 + TOWER_FIELDS];
};

static void *answer (void *data)
{
	struct reply *reply = data;

	if (reply->code == RIL_RESULT_OK)
		reply->result (reply->code, reply->command, reply->record, sizeof reply->record, reply->param);
	else
		reply->result (reply->code, reply->command, NULL, 0, reply->param);
	free (reply);
	return NULL;
}

intptr_t RIL_Initialize (uint32_t dwIndex, RILRESULTCALLBACK pfnResult, RILNOTIFYCALLBACK pfnNotify, uint32_t dwNotificationClasses, uint32_t dwParam, void **lphRil)
{
	FILE *input = fopen (TOWER_FILE, "r");
	struct session *session;

	if (input == NULL)
		return E_FAIL;
	fclose (input);
	session = calloc (1, sizeof *session);
	if (session == NULL)
		return E_FAIL;
	session->result = pfnResult;
	session->param = dwParam;
	*lphRil = session;
	return 0;
}

intptr_t RIL_GetCellTowerInfo (void *hRil)
{
	struct session *session = hRil;
	struct reply *reply = malloc (sizeof *reply);
	FILE *input = fopen (TOWER_FILE, "r");
	pthread_t thread;
	int field = 0;

	if (reply != NULL && input != NULL)
		while (field < TOWER_FIELDS && fscanf (input, "%" SCNu32, &reply->record[2 + field]) == 1)
			field++;
	if (input != NULL)
		fclose (input);
	if (field == 0)
	{
		free (reply);
		return E_FAIL;
	}
	reply->result = session->result;
	reply->param = session->param;
	reply->command = ++session->commands;
	reply->code = field < TOWER_FIELDS ? RIL_RESULT_NOCARRIER : RIL_RESULT_OK;
	reply->record[0] = sizeof reply->record;
	reply->record[1] = (1u << TOWER_FIELDS) - 1;
	if (pthread_create (&thread, NULL, answer, reply) != 0)
	{
		free (reply);
		return E_FAIL;
	}
	pthread_detach (thread);
	return session->commands;
}

intptr_t RIL_Deinitialize (void *hRil)
{
	free (hRil);
	return 0;
}
