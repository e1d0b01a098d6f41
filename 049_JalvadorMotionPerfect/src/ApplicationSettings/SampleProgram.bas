' Sample program
DIM count AS INTEGER
count = 0
WHILE count < 10
  MOVE(100)
  WAIT IDLE
  count = count + 1
WEND
PRINT "Done"
STOP
