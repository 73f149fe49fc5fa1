"""Prints the directly-follows graph of part 002's merged log, a CSV whose header already uses
pm4py's keys. Usage: python process_mining_script.py LOG"""
import sys

import pandas as pd
import pm4py

log = pm4py.format_dataframe(pd.read_csv(sys.argv[1]), case_id="case:concept:name",
                             activity_key="concept:name", timestamp_key="time:timestamp")
dfg, start_activities, end_activities = pm4py.discover_dfg(log)
print("Directly-follows graph:", *(f"{a} -> {b}: {n}" for (a, b), n in dfg.items()), sep="\n")
print("Start activities:", *(f"{a}: {n}" for a, n in start_activities.items()), sep="\n")
print("End activities:", *(f"{a}: {n}" for a, n in end_activities.items()), sep="\n")
