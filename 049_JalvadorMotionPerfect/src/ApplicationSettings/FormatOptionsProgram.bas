' Format options preview
FOR i = 1 TO 10
  IF VR(i) > 0 THEN
    MOVE(VR(i))
  ENDIF
NEXT i
STOP
