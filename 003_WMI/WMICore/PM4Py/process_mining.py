"""Prints the directly-follows graph of a part 003 log (columns ProcessID, ProcessName, StartTime),
in plain ASCII for the code page that PMCommander reads. Usage: python process_mining.py LOG"""
import sys

import pandas as pd
import pm4py

log = pm4py.format_dataframe(pd.read_csv(sys.argv[1]), case_id="ProcessID",
                             activity_key="ProcessName", timestamp_key="StartTime")
dfg, start_activities, end_activities = pm4py.discover_dfg(log)
print("Directly-follows graph:", *(f"{a} -> {b}: {n}" for (a, b), n in dfg.items()), sep="\n")
print("Start activities:", *(f"{a}: {n}" for a, n in start_activities.items()), sep="\n")
print("End activities:", *(f"{a}: {n}" for a, n in end_activities.items()), sep="\n")
