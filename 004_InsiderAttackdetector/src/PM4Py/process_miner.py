"""Saves the directly-follows graph of a part 004 or 005 log as FOLDER/dfg.png, the log's columns
being named by the arguments. Usage: python process_miner.py LOG FOLDER CASE ACTIVITY TIMESTAMP"""
import os
import sys

import pandas as pd
import pm4py

log_path, folder, case_id, activity, timestamp = sys.argv[1:6]
os.makedirs(folder, exist_ok=True)
log = pm4py.format_dataframe(pd.read_csv(log_path), case_id=case_id, activity_key=activity, timestamp_key=timestamp)
dfg, start_activities, end_activities = pm4py.discover_dfg(log)
pm4py.save_vis_dfg(dfg, start_activities, end_activities, os.path.join(folder, "dfg.png"))
