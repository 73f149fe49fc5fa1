"""Stand-in for pm4py, which can't be installed here (no PyPI): the functions that the parts' mining
scripts call, with pm4py's signatures, doing the work on the pandas DataFrame they are given. The
DFG's picture is drawn by Graphviz's `dot`."""
import json
import os
import subprocess

import pandas as pd

CASE, ACTIVITY, TIMESTAMP = "case:concept:name", "concept:name", "time:timestamp"


def format_dataframe(df, case_id=CASE, activity_key=ACTIVITY, timestamp_key=TIMESTAMP, timest_format=None):
    """Renames the columns to the XES keys, parses the timestamps and orders each case by time."""
    df = df.rename(columns={case_id: CASE, activity_key: ACTIVITY, timestamp_key: TIMESTAMP})
    df[CASE] = df[CASE].astype(str)
    df[ACTIVITY] = df[ACTIVITY].astype(str)
    df[TIMESTAMP] = pd.to_datetime(df[TIMESTAMP], utc=True, format=timest_format)
    return df.sort_values([CASE, TIMESTAMP], kind="stable").reset_index(drop=True)


def discover_dfg(log, activity_key=ACTIVITY, timestamp_key=TIMESTAMP, case_id_key=CASE):
    """Returns (dfg, start_activities, end_activities): counts of directly-follows pairs and of the
    first and last activity of each case."""
    dfg, start_activities, end_activities = {}, {}, {}
    for _, activities in log.groupby(case_id_key, sort=False)[activity_key]:
        activities = list(activities)
        start_activities[activities[0]] = start_activities.get(activities[0], 0) + 1
        end_activities[activities[-1]] = end_activities.get(activities[-1], 0) + 1
        for pair in zip(activities, activities[1:]):
            dfg[pair] = dfg.get(pair, 0) + 1
    return dfg, start_activities, end_activities


def save_vis_dfg(dfg, start_activities, end_activities, file_path, bgcolor="white", rankdir="LR"):
    """Writes the DFG as DOT and has `dot` draw it in the format of file_path's extension."""
    name = lambda activity: json.dumps(str(activity), ensure_ascii=False)
    lines = [f'digraph dfg {{ rankdir={rankdir}; bgcolor="{bgcolor}";',
             '"@@start" [shape=circle label=""]; "@@end" [shape=doublecircle label=""];']
    lines += [f'"@@start" -> {name(a)} [label="{n}"];' for a, n in start_activities.items()]
    lines += [f'{name(a)} -> {name(b)} [label="{n}"];' for (a, b), n in dfg.items()]
    lines += [f'{name(a)} -> "@@end" [label="{n}"];' for a, n in end_activities.items()]
    file_format = os.path.splitext(file_path)[1][1:] or "png"
    subprocess.run(["dot", "-T" + file_format, "-o", file_path], input="\n".join(lines + ["}"]), text=True, check=True)
